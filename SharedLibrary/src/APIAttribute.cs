using System;

namespace SharedLibrary
{
    /// <summary>
    /// Which part of the program a public type or member serves.
    /// </summary>
    public enum APICategory
    {
        None,
        App,
        Aspect,
        Core,
        Debug,
        Framework,
        Phoenix,
        Windows,
        WPF,
    }

    /// <summary>
    /// Marks a type or member as part of the programming interface, with its category and an
    /// optional description. It documents the code; nothing reads it at run time, so the
    /// arguments are not kept.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Constructor | AttributeTargets.Property | AttributeTargets.Method, AllowMultiple = false)]
    public class APIAttribute : Attribute
    {
        public APIAttribute(APICategory category)
        {
        }

        public APIAttribute(string description)
        {
        }

        public APIAttribute(APICategory category, string description)
        {
        }
    }

    /// <summary>
    /// The member does no meter I/O.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Property)]
    public class NoIoAttribute : Attribute
    {
    }

    /// <summary>
    /// The member does meter I/O.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Property)]
    public class DoesIoAttribute : Attribute
    {
    }

    /// <summary>
    /// The member changes no settings.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Property)]
    public class NoChangesAttribute : Attribute
    {
    }

    /// <summary>
    /// The member only reads.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Property)]
    public class ReadOnlyAttribute : Attribute
    {
    }
}
