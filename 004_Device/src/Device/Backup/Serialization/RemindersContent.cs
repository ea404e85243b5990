/*
 * Root of a reminders backup, where Reminders holds one ReminderRecord per reminder.
 */
using System.Reflection;

namespace ZALRELIN.Device.Backup.Serialization
{
    class RemindersContent
    {
        [Obfuscation]
        public ReminderRecord[] Reminders;
    }
}
