namespace EvsaNex.Core;

/// <summary>The product's names, in one place.</summary>
public static class Branding
{
    /// <summary>The product name, also the community name shown before a manifest arrives.</summary>
    public const string Name = "EvsaNex";

    /// <summary>The launcher's product name, as its file version information carries it.</summary>
    public const string AppName = "EvsaNex";

    /// <summary>The launcher's file name (the App's assembly name).</summary>
    public const string ExeFileName = "EvsaNex.App.exe";

    /// <summary>Every name the launcher answered to before this one.</summary>
    public static readonly IReadOnlyList<string> FormerAppNames = [];

    /// <summary>The copyright line of the About box.</summary>
    public const string CopyrightLine = "© " + Name;
}
