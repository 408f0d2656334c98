namespace TorleLix.Updater;

/// <summary>The files and processes that <see cref="UpdateInstaller"/> works on.</summary>
public interface IUpdateFileSystem
{
    string? ProcessPath { get; }

    IReadOnlyList<string> ListFiles(string directory);

    void Copy(string source, string destination);

    void Delete(string file);

    void Start(string path);

    void Exit(int code);
}
