/*
 * Converts objects to and from property list trees through reflection. Serialize builds the tree
 * with ToPList and writes it as XML, and Deserialize reads a tree and rebuilds the requested type
 * with FromPList. Both directions walk the same Members sequence, so the dict keys that are
 * written are the same names that are later looked up. Containers recurse member by member and
 * item by item.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using Claunia.PropertyList;

namespace ZALRELIN.Device.Backup.Serialization
{
    /// <summary>
    /// Maps a content object to an XML property list and back: a dict keyed by public field and
    /// read/write property name ([XmlIgnore] and [NonSerialized] skipped), enums as integers,
    /// DateTime as UTC dates, byte[] as data, arrays as arrays, other objects as dicts.
    /// A missing value loads as the default, a missing array as an empty array.
    /// </summary>
    internal static class PListSerializer
    {
        public static void Serialize(object content, Stream stream)
        {
            PropertyListParser.SaveAsXml(ToPList(content), stream);
        }

        public static T Deserialize<T>(Stream stream)
        {
            return (T)FromPList(ZALRELIN.Serialization.NSPropertyList.FromStream(stream).Root, typeof(T));
        }

        /// <summary>The mapped members of type, base class first, each in declaration order.</summary>
        private static IEnumerable<MemberInfo> Members(Type type)
        {
            // Object and ValueType end the recursion, which lists inherited members before the
            // type's own members.
            if (type.BaseType != null && type.BaseType != typeof(object) && type.BaseType != typeof(ValueType))
                foreach (MemberInfo m in Members(type.BaseType))
                    yield return m;
            const BindingFlags flags = BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly;
            // Readonly, NonSerialized and XmlIgnore fields are skipped, and ordering by metadata
            // token follows declaration order.
            foreach (FieldInfo f in type.GetFields(flags).OrderBy(f => f.MetadataToken))
                if (!f.IsNotSerialized && !f.IsInitOnly && !f.IsDefined(typeof(XmlIgnoreAttribute), true))
                    yield return f;
            foreach (PropertyInfo p in type.GetProperties(flags).OrderBy(p => p.MetadataToken))
                if (p.CanRead && p.CanWrite && p.GetIndexParameters().Length == 0 && p.GetSetMethod() != null
                    && !p.IsDefined(typeof(XmlIgnoreAttribute), true))
                    yield return p;
        }

        private static Type TypeOf(MemberInfo m)
        {
            FieldInfo f = m as FieldInfo;
            return f != null ? f.FieldType : ((PropertyInfo)m).PropertyType;
        }

        private static NSObject ToPList(object value)
        {
            if (value == null)
                return null;
            Type type = value.GetType();
            if (value is string)
                return new NSString((string)value);
            // Bool and the floating types are tested before IsPrimitive, which also matches them;
            // otherwise 1.5 would be written through Convert.ToInt64 as 2, and true as 1.
            if (value is bool)
                return new NSNumber((bool)value);
            if (type.IsEnum)
                return new NSNumber(Convert.ToInt64(value));
            if (value is float || value is double || value is decimal)
                return new NSNumber(Convert.ToDouble(value));
            if (type.IsPrimitive)
                return new NSNumber(Convert.ToInt64(value));
            if (value is DateTime)
                return new NSDate(ToUtc((DateTime)value));
            // A TimeSpan is written as its tick count, so one second becomes 10000000.
            if (value is TimeSpan)
                return new NSNumber(((TimeSpan)value).Ticks);
            if (value is Guid)
                return new NSString(value.ToString());
            if (value is byte[])
                return new NSData((byte[])value);
            // This test comes after the byte[] test because byte[] is also an Array. Null items
            // are dropped, so an array of three items with one null loads back with two.
            if (value is Array)
            {
                NSArray array = new NSArray();
                foreach (object item in (Array)value)
                {
                    NSObject o = ToPList(item);
                    if (o != null)
                        array.Add(o);
                }
                return array;
            }
            NSDictionary dict = new NSDictionary();
            foreach (MemberInfo m in Members(type))
            {
                FieldInfo f = m as FieldInfo;
                NSObject o = ToPList(f != null ? f.GetValue(value) : ((PropertyInfo)m).GetValue(value, null));
                // Null members are left out of the dict and load back through the missing-value
                // rules in FromPList.
                if (o != null)
                    dict.Add(m.Name, o);
            }
            return dict;
        }

        private static object FromPList(NSObject o, Type type)
        {
            if (o == null)
                return type.IsArray ? Array.CreateInstance(type.GetElementType(), 0) : (type.IsValueType ? Activator.CreateInstance(type) : null);
            if (type == typeof(string))
                return o is NSString ? ((NSString)o).Content : o.ToString();
            NSNumber number = o as NSNumber;
            if (type == typeof(bool))
                return number != null ? number.ToBool() : bool.Parse(o.ToString());
            if (type.IsEnum)
                return Enum.ToObject(type, number != null ? number.ToLong() : long.Parse(o.ToString()));
            // Numbers are read as double or long and then converted to the member's type; an int
            // member stored as 7 comes back from ToLong as 7.
            if (type == typeof(float) || type == typeof(double) || type == typeof(decimal))
                return Convert.ChangeType(number.ToDouble(), type);
            if (type.IsPrimitive)
                return Convert.ChangeType(number.ToLong(), type);
            if (type == typeof(DateTime))
                return ToUtc(((NSDate)o).Date);
            if (type == typeof(TimeSpan))
                return new TimeSpan(number.ToLong());
            if (type == typeof(Guid))
                return new Guid(o.ToString());
            if (type == typeof(byte[]))
                return ((NSData)o).Bytes;
            if (type.IsArray)
            {
                NSArray array = (NSArray)o;
                Array result = Array.CreateInstance(type.GetElementType(), array.Count);
                for (int i = 0; i < array.Count; i++)
                    result.SetValue(FromPList(array[i], type.GetElementType()), i);
                return result;
            }
            NSDictionary dict = (NSDictionary)o;
            // Types with a parameterless constructor, public or not, are built with it so that
            // field initializers run; other types are created without any constructor, which
            // leaves every field zero or null.
            object target = type.IsValueType || type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                ? Activator.CreateInstance(type, true)
                : FormatterServices.GetUninitializedObject(type);
            foreach (MemberInfo m in Members(type))
            {
                NSObject item;
                dict.TryGetValue(m.Name, out item);
                // A missing non-array member keeps whatever value the constructor gave it, while a
                // missing array member is set to an empty array.
                if (item == null && !TypeOf(m).IsArray)
                    continue;
                object value = FromPList(item, TypeOf(m));
                FieldInfo f = m as FieldInfo;
                if (f != null)
                    f.SetValue(target, value);
                else
                    ((PropertyInfo)m).SetValue(target, value, null);
            }
            return target;
        }

        private static DateTime ToUtc(DateTime time)
        {
            // Only Local times are shifted; Unspecified and Utc times keep their clock value and
            // are only relabeled, so an Unspecified 10:00 becomes 10:00 UTC.
            return time.Kind == DateTimeKind.Local ? time.ToUniversalTime() : DateTime.SpecifyKind(time, DateTimeKind.Utc);
        }
    }
}
