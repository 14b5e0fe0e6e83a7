/*
 * Checks the language list against the dictionaries: every listed code needs its compiled
 * dictionary among the assembly's WPF resources, and every source dictionary must define the same
 * keys as English.
 */
using System.Collections;
using System.Resources;
using System.Xml.Linq;
using ScreenRecorder.Language;
using Xunit;

namespace ScreenRecorder.Tests.Language;

public class LanguageDictionaryTests
{
    [Fact]
    public void EveryListedLanguageHasItsCompiledDictionary()
    {
        var assembly = typeof(LanguageService).Assembly;
        using var stream = assembly.GetManifestResourceStream("ScreenRecorder.Language.g.resources");
        Assert.NotNull(stream);
        var compiled = new ResourceReader(stream).Cast<DictionaryEntry>().Select(e => (string)e.Key).ToHashSet();

        var codes = LanguageService.Instance.LanguageList.Select(l => l.RegionCode).ToList();
        Assert.Equal(16, codes.Count);
        // LoadLanguageDictionary asks for Resources/Lang_{code}.xaml, compiled to lower-case BAML.
        Assert.All(codes, code => Assert.Contains($"resources/lang_{code}.baml", compiled));
    }

    [Fact]
    public void AllDictionariesHoldTheSameKeys()
    {
        var dir = Path.Combine(RepoRoot(), "ScreenRecorder.Language", "Resources");
        XNamespace x = "http://schemas.microsoft.com/winfx/2006/xaml";
        // Takes the x:Key of each top-level element, sorted so the comparison ignores order; an
        // element without a key adds null.
        var keySets = LanguageService.Instance.LanguageList.ToDictionary(
            l => l.RegionCode,
            l => XDocument.Load(Path.Combine(dir, $"Lang_{l.RegionCode}.xaml")).Root.Elements()
                .Select(e => (string)e.Attribute(x + "Key")).OrderBy(k => k).ToList());

        var english = keySets["en"];
        // Proves keys were actually read before the lists are compared.
        Assert.Contains("Hint6", english);
        Assert.All(keySets, pair => Assert.Equal(english, pair.Value));
    }

    /// <summary>
    /// Walks up from the test output folder to the one holding ScreenRecorder.sln; with no such
    /// parent, GetDirectoryName returns null at the root and Path.Combine throws
    /// ArgumentNullException.
    /// </summary>
    internal static string RepoRoot()
    {
        var dir = AppContext.BaseDirectory;
        while (!File.Exists(Path.Combine(dir, "ScreenRecorder.sln")))
        {
            dir = Path.GetDirectoryName(dir);
        }
        return dir;
    }
}
