using System;

namespace BrideNor
{
    /// <summary>
    /// Marks a static method as an entry point that native callers reach directly.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class DNCoreInteropTaskFunctionAttribute : Attribute
    {
    }
}
