#region ReSharper settings

// ReSharper disable RedundantNameQualifier
// ReSharper disable InconsistentNaming
// ReSharper disable RedundantUsingDirective
// ReSharper disable MemberHidesStaticFromOuterClass
#endregion

namespace Firebase
{
    using System.Diagnostics.CodeAnalysis;

    internal class AppOptions
    {
        /// <summary>
        /// Only the assembly can set this value.
        /// </summary>
        public string GoogleAnalyticsTrackingId { get; internal set; }
    }
}
