using System;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography;
using Xunit;

// Each test runs the built Program.dll as a child process in a temporary folder, as a user would.
public class ProgramTests : IDisposable
{
    static readonly byte[] Find = Convert.FromHexString("80B9872E0000000F851F0D000080B9812E0000000F84120D000089C0");
    static readonly byte[] Replaces = Convert.FromHexString("80B9872E0000000F851F0D0000C681812E000001EB04120D000089C0");

    readonly string folder = Directory.CreateTempSubdirectory().FullName;

    public void Dispose() => Directory.Delete(folder, true);

    (int Code, string Output) Run(params string[] args)
    {
        var start = new ProcessStartInfo("dotnet") { WorkingDirectory = folder, RedirectStandardOutput = true };
        start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "Program.dll"));
        foreach (string arg in args) start.ArgumentList.Add(arg);
        using var process = Process.Start(start);
        string output = process.StandardOutput.ReadToEnd();
        process.WaitForExit();
        return (process.ExitCode, output);
    }

    string InFolder(string name) => Path.Combine(folder, name);

    [Fact]
    public void PatchesEveryWholePatternBacksUpAndWritesHash()
    {
        // Two whole patterns, then one cut short by the end of the file.
        byte[] Layout(byte[] pattern) => [1, 2, .. pattern, 3, .. pattern, 4, .. Find[..27]];
        File.WriteAllBytes(InFolder("eboot.bin"), Layout(Find));

        Assert.Equal(0, Run("eboot.bin").Code);

        byte[] patched = File.ReadAllBytes(InFolder("eboot.bin"));
        Assert.Equal(Layout(Replaces), patched);
        Assert.Equal(Layout(Find), File.ReadAllBytes(InFolder("eboot.bak")));
        Assert.Equal(Convert.ToHexStringLower(MD5.HashData(patched)), File.ReadAllText(InFolder("eboot.hash")));
    }

    [Fact]
    public void RefusesWhenEbootBakStandsInFolder()
    {
        File.WriteAllBytes(InFolder("eboot.bak"), []);
        File.WriteAllBytes(InFolder("eboot.bin"), Find);

        var (code, output) = Run("eboot.bin");

        Assert.Equal(255, code);
        Assert.Contains("Already ran", output);
        Assert.Equal(Find, File.ReadAllBytes(InFolder("eboot.bin")));
        Assert.False(File.Exists(InFolder("eboot.hash")));

        // A backup beside a file elsewhere refuses the run the same way, without a crash.
        File.Delete(InFolder("eboot.bak"));
        Directory.CreateDirectory(InFolder("game"));
        File.WriteAllBytes(InFolder("game/eboot.bak"), []);
        File.WriteAllBytes(InFolder("game/eboot.bin"), Find);

        Assert.Equal(255, Run("game/eboot.bin").Code);
        Assert.Equal(Find, File.ReadAllBytes(InFolder("game/eboot.bin")));
        Assert.False(File.Exists(InFolder("eboot.hash")));
    }

    [Fact]
    public void WithoutArgumentPrintsUsageAndWritesNothing()
    {
        var (code, output) = Run();

        Assert.Equal(0, code);
        Assert.Contains("Usage:", output);
        Assert.Empty(Directory.GetFileSystemEntries(folder));
    }
}
