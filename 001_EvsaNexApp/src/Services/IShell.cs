namespace EvsaNex.App.Services;



/// <summary>Ouvre des adresses/dossiers et copie du texte.</summary>

public interface IShell

{

    /// <summary>
    /// The bool result reports whether opening the address or folder succeeded.
    /// </summary>
    bool Open(string target);

    bool CopyText(string text);

    /// <summary>Copie un jeton sensible en y marquant qu'il ne doit jamais passer par l'historique du presse-papiers (NFR9, ARCH9).</summary>

    bool CopySecret(string text);

    /// <summary>
    /// Reports whether the game window is currently open.
    /// </summary>
    bool IsGameWindowOpen();

}
