/*
 * Exercises Ini with xUnit: each test writes a temporary file of given lines, opens it with Ini
 * and checks reads, writes, section erasure and saving or loading of Windows Forms controls.
 * Writes are verified by reading the file straight back, so each write is expected to reach disk
 * at once, with no separate save call.
 */
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Settings;
using Xunit;

public class IniTests
{
    /// <summary>
    /// Writes each argument as one line of a fresh temporary file and returns its path; with no
    /// arguments the file is empty.
    /// </summary>
    static string TempFile(params string[] lines)
    {
        string path = System.IO.Path.GetTempFileName();
        File.WriteAllLines(path, lines);
        return path;
    }

    [Fact]
    public void OpensFiles()
    {
        string path = TempFile("[A]", "k=v");
        Assert.Equal("v", new Ini(path).ReadString("A", "k", "?"));
        // A file that does not exist must yield the default rather than throw.
        Assert.Equal("?", new Ini(path + ".missing").ReadString("A", "k", "?"));

        // The parameterless constructor loads nothing, so Path has to be set before Load is
        // called.
        Ini ini = new Ini();
        ini.Path = path;
        ini.Load();
        Assert.Equal("v", ini.ReadString("A", "k", "?"));

        // The stream keeps the file open with shared read and write access, and
        // WriteSafeReadAllLines is still expected to return its lines.
        using (var writer = new FileStream(path, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite))
            Assert.Equal(new[] { "[A]", "k=v" }, ini.WriteSafeReadAllLines(path));
    }

    [Fact]
    public void ReadsValuesInAnyCaseWithDefaults()
    {
        // Only sits under [Later], so reading it from Main must give the default.
        Ini ini = new Ini(TempFile("[Main]", "Name=zeta", "Count=42", "On=1", "Off=0", "[Later]", "Only=x"));
        Assert.Equal("zeta", ini.ReadString("main", "NAME", "?"));
        Assert.Equal("zeta", ini.GetString("MAIN", "name", "?"));
        Assert.Equal(42, ini.ReadInteger("Main", "Count", 0));
        // Stored values 1 and 0 are read as true and false.
        Assert.True(ini.ReadBool("Main", "On", false));
        Assert.False(ini.GetBoolean("Main", "Off", true));
        Assert.Equal("?", ini.ReadString("Main", "Missing", "?"));
        Assert.Equal(7, ini.ReadInteger("Nowhere", "Count", 7));
        Assert.True(ini.ReadBool("Nowhere", "On", true));
        Assert.Equal("?", ini.ReadString("Main", "Only", "?"));
    }

    [Fact]
    public void WritesAndSavesAtOnce()
    {
        string path = TempFile("[A]", "x=1");
        Ini ini = new Ini(path);
        ini.WriteString("A", "x", "2");
        ini.WriteInteger("A", "n", 5);
        ini.WriteBool("B", "b", true);
        // Within A the new key n is expected before x, and the new section B is appended after A.
        Assert.Equal(new[] { "[A]", "n=5", "x=2", "[B]", "b=1" }, File.ReadAllLines(path));
        Ini again = new Ini(path);
        Assert.Equal("2", again.ReadString("A", "x", "?"));
        Assert.Equal(5, again.ReadInteger("A", "n", 0));
        Assert.True(again.ReadBool("B", "b", false));
    }

    [Fact]
    public void WritesAKeyItsSectionLacksUnderThatSection()
    {
        string path = TempFile("[A]", "x=1", "[B]", "k=2");
        // k exists only in B, so writing it under A must add it to A while B keeps its own value
        // of 2.
        new Ini(path).WriteString("A", "k", "9");
        Ini again = new Ini(path);
        Assert.Equal("9", again.ReadString("A", "k", "?"));
        Assert.Equal("2", again.ReadString("B", "k", "?"));
    }

    [Fact]
    public void SettingShortcutsReadTheSettingsSection()
    {
        // The Setting overload is chosen by the default's type (string, int or bool), and every
        // lookup reads the Settings section.
        Ini ini = new Ini(TempFile("[Settings]", "Name=zeta", "Count=3", "On=1"));
        Assert.Equal("zeta", ini.Setting("Name", "?"));
        Assert.Equal(3, ini.Setting("Count", 0));
        Assert.True(ini.Setting("On", false));
        Assert.Equal(9, ini.Setting("Missing", 9));
    }

    [Fact]
    public void EraseSectionKeepsTheOthersAndSaves()
    {
        string path = TempFile("[A]", "a=1", "[B]", "b=2", "[C]", "c=3");
        // Lowercase b still erases [B], and the rest of the file is rewritten without it.
        new Ini(path).EraseSection("b");
        Assert.Equal(new[] { "[A]", "a=1", "[C]", "c=3" }, File.ReadAllLines(path));
    }

    [Fact]
    public void SavesAndLoadsControls()
    {
        string path = TempFile();
        Ini ini = new Ini(path);
        ini.SaveSetting("Text", new TextBox { Text = "hello" });
        // The optional third argument names the section to use.
        ini.SaveSetting("Check", new CheckBox { Checked = true }, "Controls");
        ini.SaveSetting("Radio", new RadioButton { Checked = true });
        ini.SaveSetting("Title", new Form { Text = "Main window" });
        ini.SaveSetting("Combo", new ComboBox { Text = "BETA" }, "Controls");

        Ini again = new Ini(path);
        var text = new TextBox();
        var check = new CheckBox();
        var radio = new RadioButton();
        var form = new Form();
        var combo = new ComboBox();
        combo.Items.AddRange(new object[] { "alpha", "beta" });
        again.LoadSetting("Text", text);
        again.LoadSetting("Check", check, "Controls", false);
        again.LoadSetting("Radio", radio);
        again.LoadSetting("Title", form);
        // The stored text BETA should select the item beta, so matching ignores case.
        again.LoadSetting("Combo", combo, "Controls", "");
        Assert.Equal("hello", text.Text);
        Assert.True(check.Checked);
        Assert.True(radio.Checked);
        Assert.Equal("Main window", form.Text);
        Assert.Equal("beta", combo.SelectedItem);

        var other = new ComboBox();
        other.Items.Add("alpha");
        // When no item matches, nothing is selected and the combo's Text keeps the stored string.
        again.LoadSetting("Combo", other, "Controls", "");
        Assert.Null(other.SelectedItem);
        Assert.Equal("BETA", other.Text);
    }

    [Fact]
    public void SavesAndLoadsAFontDialog()
    {
        string path = TempFile();
        // Only the font's name and size are checked after the round trip through the file.
        new Ini(path).SaveSetting("Font", new FontDialog { Font = new Font("DejaVu Serif", 12) });
        var loaded = new FontDialog();
        new Ini(path).LoadSetting("Font", loaded);
        Assert.Equal("DejaVu Serif", loaded.Font.Name);
        Assert.Equal(12, loaded.Font.Size);
    }
}
