// Stand-in for Mono.Android's Java bindings (Java.Lang, Java.Util, Java.Net, Android.Runtime): the members the app calls.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Runtime;
using Java.Util;

namespace Java.Lang
{
    public class Object : IJavaObject
    {
        public Class Class => Class.FromType(GetType());
    }

    public sealed class Class : Object
    {
        private readonly Type type;

        private Class(Type type)
        {
            this.type = type;
        }

        public string Name => type.FullName;

        public static Class FromType(Type type) => new Class(type);

        public bool IsInstance(Object obj) => type.IsInstanceOfType(obj);
    }

    public interface ICharSequence : IJavaObject
    {
        int Length();
    }

    public sealed class String : Object, ICharSequence
    {
        private readonly string value;

        public String(string value)
        {
            this.value = value;
        }

        public int Length() => value.Length;

        public override string ToString() => value;
    }
}

namespace Java.Util
{
    public class Date : Java.Lang.Object
    {
        public Date()
        {
            Time = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        }

        // As in Java: year counts from 1900, month from 0; local time.
        public Date(int year, int month, int day)
        {
            Time = new DateTimeOffset(new DateTime(1900 + year, 1, 1).AddMonths(month).AddDays(day - 1)).ToUnixTimeMilliseconds();
        }

        public long Time { get; set; }
    }

    public interface IEnumeration : IJavaObject
    {
        bool HasMoreElements { get; }

        Java.Lang.Object NextElement();
    }

    internal sealed class Enumeration : Java.Lang.Object, IEnumeration
    {
        private readonly Queue<Java.Lang.Object> items;

        internal Enumeration(IEnumerable<Java.Lang.Object> items)
        {
            this.items = new Queue<Java.Lang.Object>(items);
        }

        public bool HasMoreElements => items.Count > 0;

        public Java.Lang.Object NextElement() => items.Dequeue();
    }
}

namespace Java.Net
{
    public sealed class NetworkInterface : Java.Lang.Object
    {
        private readonly System.Net.NetworkInformation.NetworkInterface nic;

        private NetworkInterface(System.Net.NetworkInformation.NetworkInterface nic)
        {
            this.nic = nic;
        }

        public static IEnumeration NetworkInterfaces =>
            new Enumeration(System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces().Select(n => new NetworkInterface(n)));

        public string DisplayName => nic.Name;

        // Null when the interface has no hardware address (empty or all zero, as loopback).
        public byte[] GetHardwareAddress()
        {
            var bytes = nic.GetPhysicalAddress().GetAddressBytes();
            return bytes.Any(b => b != 0) ? bytes : null;
        }
    }
}

namespace Android.Runtime
{
    public interface IJavaObject
    {
    }

    public enum JniHandleOwnership
    {
    }

    public static class Extensions
    {
        public static TResult JavaCast<TResult>(this IJavaObject instance) where TResult : class, IJavaObject => (TResult)instance;
    }
}
