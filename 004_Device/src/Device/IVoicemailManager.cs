/*
 * Declares voicemail access: one list whose Add builds an entry from a file, number, time,
 * duration and state, with each voicemail also being file and playable media.
 */
using System;

namespace ZALRELIN.Device
{
    public interface IVoicemailManager : IMobilePrepareSaveSync
    {
        IVoicemailList Voicemails { get; }
    }

    public interface IVoicemailList : IMobileList<IVoicemail>
    {
        IVoicemail Add(string fileName, string number, DateTime time, double duration, VoicemailState state);
    }

    public interface IVoicemail : IFileMedia, IPlayableMedia
    {
        object Id { get; }
        string Number { get; }
        string Name { get; }
        VoicemailState State { get; }
    }

    public enum VoicemailState
    {
        Unheard,
        Heard,
        Deleted
    }
}
