/*
 * Defines a marker attribute, with no data, that can go on any code element.
 */
using System;
using System.Linq;

namespace IF.CodeQuality
{
    /// <summary>
    /// The attribute is applied to its own class.
    /// </summary>
    [RequireTests]
    [AttributeUsage(AttributeTargets.All)]
    public sealed class RequireTestsAttribute : Attribute
    {
        public RequireTestsAttribute()
        {
        }
    }
}
