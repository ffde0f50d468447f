using System.Windows.Input;

namespace EvsaNex.App.ViewModels;

/// <summary>One row in a links panel.</summary>
public sealed record LinkRow(string Title, ICommand OpenCommand);
