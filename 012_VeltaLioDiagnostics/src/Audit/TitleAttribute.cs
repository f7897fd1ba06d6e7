using System;

namespace VeltaLio.Diagnostics.Audit;

/// <summary>
/// The module title that an audit event enum logs under.
/// </summary>
[AttributeUsage(AttributeTargets.Enum)]
public class TitleAttribute : Attribute
{
    public TitleAttribute(string title) => Title = title;

    public string Title { get; }
}
