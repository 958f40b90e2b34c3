/*
 * Checks that the language code saved in the add-in's language file decides which text
 * CustomAppLanguage gives as Content5. Each case deletes the file, may write new JSON, then builds
 * a fresh CustomAppLanguage, so nothing from an earlier case carries over.
 */
using LanvoRo.Language;
using LanvoRo.Resources;
using Xunit;

namespace LanvoRo.Tests;

/// <summary>
/// Language/language.json picks the texts the merge shows.
/// </summary>
public class LanguageTests
{
    private static string MergeText(string? languageJson)
    {
        File.Delete(LanguageFolderClass.LanguageJson);
        if (languageJson != null) File.WriteAllText(LanguageFolderClass.LanguageJson, languageJson);
        return new CustomAppLanguage().Content5;
    }

    [Fact]
    public void The_saved_language_picks_the_texts()
    {
        Assert.Equal("FUSIONNER DES DESSINS", MergeText("{\"LanguageSet\":\"fr\"}"));
        // A lower-case first letter in the key is accepted too.
        Assert.Equal("図面を結合", MergeText("{\"languageSet\":\"jp\"}"));
    }

    [Fact]
    public void An_unknown_code_or_no_file_falls_back_to_English()
    {
        // The code itself must match exactly: "FR" is not taken as "fr".
        Assert.Equal("MERGE DRAWINGS", MergeText("{\"LanguageSet\":\"FR\"}"));
        Assert.Equal("MERGE DRAWINGS", MergeText(null));
    }
}
