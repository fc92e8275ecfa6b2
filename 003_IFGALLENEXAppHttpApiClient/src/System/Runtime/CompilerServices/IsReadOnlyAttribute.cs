namespace System.Runtime.CompilerServices
{
    /// <summary>
    /// Defines isReadOnly
    /// </summary>
    internal sealed class IsReadOnlyAttribute : Attribute
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="IsReadOnlyAttribute"/> class.
        /// </summary>
        public IsReadOnlyAttribute()
        {
        }
    }
}
