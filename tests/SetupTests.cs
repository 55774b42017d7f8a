/*
 * Tests of JumperSetup.exe through its Main and, by reflection, its private members, with the
 * message boxes answered from here and the per-user folder in a temp folder.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// The assembly attribute runs these tests one at a time because they share the registry key, the
/// Temp folder and Setup's static fields.
/// </summary>
public class SetupTests {
    const string Key = @"Software\Microsoft\Windows\CurrentVersion\Uninstall\CyleFen";
    const BindingFlags Hidden = BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance;
    /// <summary>
    /// Field initializers run before the static constructor body, so Temp already exists when it
    /// goes into XDG_DATA_HOME.
    /// </summary>
    static readonly string Temp = NewFolder();
    static readonly Type Setup;
    static readonly string Base;

    static SetupTests() {
        // Setup reads LocalApplicationData once, when it is first touched.
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", Temp);
        // Setup is loaded only after the variable is set, so its Base lies under Temp; passing
        // true makes a missing assembly throw rather than return null.
        Setup = Type.GetType("SolraDor.Setup, JumperSetup", true);
        Base = (string)Setup.GetField("Base", Hidden).GetValue(null);
    }

    static string NewFolder() {
        return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;
    }

    /// <summary>
    /// Rethrowing the inner exception lets Assert.Throws&lt;IOException&gt; see the exception the
    /// method itself raised.
    /// </summary>
    static object Call(string name, params object[] args) {
        try {
            return Setup.GetMethod(name, Hidden).Invoke(null, args);
        } catch (TargetInvocationException e) {
            throw e.InnerException;
        }
    }

    // Runs Main with --remove, answers each message box with Yes, or else OK, and returns their
    // captions and texts.
    static List<string> Remove() {
        // Main blocks inside each modal message box, but the Forms timer still ticks in that box's
        // message loop; every open form is then recorded and answered.
        var seen = new List<string>();
        using (var timer = new Timer { Interval = 100 }) {
            timer.Tick += (s, e) => {
                foreach (var box in Application.OpenForms.Cast<Form>().ToList()) {
                    seen.Add(box.Text + ": " + box.GetType().GetField("msgbox_text", Hidden).GetValue(box));
                    box.Controls.OfType<Button>().First(b => b.Text == "Yes" || b.Text == "OK").PerformClick();
                }
            };
            timer.Start();
            Call("Main", (object)new[] { "--remove" });
        }
        return seen;
    }

    [Fact]
    public void RemoveDeletesOnlyTheKnownFilesAndTheKey() {
        // Neither the data folder nor notes.txt is among the installed files, so both must survive
        // removal.
        string bin = Path.Combine(Base, "bin"), data = Directory.CreateDirectory(Path.Combine(Base, "data")).FullName;
        Directory.CreateDirectory(bin);
        foreach (var f in new[] { "Jumper.exe", "JumperSetup.exe", "Jumper.exe.config", "jumper_inbox.py", "notes.txt" })
            File.WriteAllText(Path.Combine(bin, f), f);
        Registry.CurrentUser.CreateSubKey(Key).Close();

        var boxes = Remove();

        Assert.StartsWith("OBRENEX JUMPER: Remove JUMPER for this user?", boxes[0]);
        Assert.StartsWith("OBRENEX JUMPER: Removed the application and shortcuts.", boxes[1]);
        Assert.Equal(new[] { Path.Combine(bin, "notes.txt") }, Directory.GetFiles(bin));
        Assert.True(Directory.Exists(data));
        Assert.Null(Registry.CurrentUser.OpenSubKey(Key));
    }

    [Fact]
    public void RemoveWithNothingInstalledSaysSoAndCreatesNothing() {
        // Deleting Temp leaves nothing installed; box 0 is the confirmation, so box 1 carries the
        // result, and Temp must not come back.
        Directory.Delete(Temp, true);
        Assert.StartsWith("OBRENEX JUMPER: No installation found.", Remove()[1]);
        Assert.False(Directory.Exists(Temp));
    }

    [Fact]
    public void LinksAreRefused() {
        string dir = NewFolder(), file = Path.Combine(dir, "file");
        File.WriteAllText(file, "mine");
        // One link stands for a folder inside the path and one for the target file itself, so each
        // check meets its own kind of link.
        using (var ln = System.Diagnostics.Process.Start("ln", "-s " + dir + " " + dir + "/folder")) ln.WaitForExit();
        using (var ln = System.Diagnostics.Process.Start("ln", "-s " + file + " " + dir + "/target")) ln.WaitForExit();

        Assert.Equal("Installation path contains a link. Refusing to write.", Assert.Throws<IOException>(() => Call("SafeDir", dir + "/folder/bin")).Message);
        Assert.Equal("Installation file is a link.", Assert.Throws<IOException>(() => Call("Extract", "Jumper.exe", dir + "/target")).Message);
        // The linked file keeps its content, so Extract refused before writing through the link.
        Assert.Equal("mine", File.ReadAllText(file));
    }

    [Fact]
    public void ExtractWritesTheBundledFilesByteForByte() {
        string target = Path.Combine(NewFolder(), "file");
        Call("Extract", "Jumper.exe", target);
        // The bundled Jumper.exe must equal the built assembly holding Win, byte for byte.
        Assert.Equal(File.ReadAllBytes(typeof(CyleFen.Win).Assembly.Location), File.ReadAllBytes(target));
        Call("Extract", "jumper_inbox.py", target);
        Assert.Equal(File.ReadAllBytes("jumper_inbox.py"), File.ReadAllBytes(target));
        File.Delete(target);
        // Since target was deleted just before, this checks that an unknown name fails without
        // leaving a file behind.
        Assert.Equal("Missing bundled application.", Assert.Throws<IOException>(() => Call("Extract", "Other.exe", target)).Message);
        Assert.False(File.Exists(target));
    }
}
