#region ReSharper settings

// ReSharper disable RedundantNameQualifier
// ReSharper disable InconsistentNaming
// ReSharper disable RedundantUsingDirective
// ReSharper disable MemberHidesStaticFromOuterClass
#endregion

namespace Firebase.Internal
{
}
