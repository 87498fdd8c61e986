/*
 * End-to-end tests that build a throwaway addon folder under the temp directory, start
 * TokenCollector.exe as a child process with scripted console answers, and then check the resource
 * files and console text it leaves behind. Each test fills its own folder through Put or
 * MakeAddon, calls Run once, and reads the results back through Read, while Dispose removes the
 * folder. Two tests call KVParser directly to pin down how it keeps comments, blank lines and
 * nesting.
 */
using KVLib;
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;

namespace TokenCollector.Tests
{
    /// <summary>
    /// Each test makes an addon folder and runs the built TokenCollector.exe in it under Mono,
    /// as the README starts it, with the answers on standard input.
    /// </summary>
    public class TokenCollectorTests : IDisposable
    {
        /// <summary>
        /// One ability with two AbilitySpecial entries and one modifier. The expected tokens are
        /// the ability name plus _Description and _Lore, one token per special key other than
        /// var_type (damage and radius), and the modifier plus _Description.
        /// </summary>
        private const String Abilities =
            "\"DOTAAbilities\"\n{\n\t\"Version\"\t\"1\"\n\t\"fire_ball\"\n\t{\n\t\t\"AbilitySpecial\"\n\t\t{\n" +
            "\t\t\t\"01\"\n\t\t\t{\n\t\t\t\t\"var_type\"\t\"FIELD_INTEGER\"\n\t\t\t\t\"damage\"\t\"100\"\n\t\t\t}\n" +
            "\t\t\t\"02\"\n\t\t\t{\n\t\t\t\t\"var_type\"\t\"FIELD_FLOAT\"\n\t\t\t\t\"radius\"\t\"250\"\n\t\t\t}\n\t\t}\n" +
            "\t\t\"Modifiers\"\n\t\t{\n\t\t\t\"modifier_burn\"\n\t\t\t{\n\t\t\t\t\"IsDebuff\"\t\"1\"\n\t\t\t}\n\t\t}\n\t}\n}\n";

        /// <summary>
        /// The item repeats modifier_burn, so the exact-count checks show that a modifier shared by
        /// two files yields its tokens only once.
        /// </summary>
        private const String Items =
            "\"DOTAAbilities\"\n{\n\t\"item_torch\"\n\t{\n\t\t\"Modifiers\"\n\t\t{\n" +
            "\t\t\t\"modifier_burn\"\n\t\t\t{\n\t\t\t}\n\t\t}\n\t}\n}\n";

        /// <summary>
        /// Ten tokens in all. AssertEmptyTokens checks each one on its own, so their order here
        /// does not matter.
        /// </summary>
        private static readonly String[] AllTokens =
        {
            "DOTA_Tooltip_ability_fire_ball", "DOTA_Tooltip_ability_fire_ball_Description", "DOTA_Tooltip_ability_fire_ball_Lore",
            "DOTA_Tooltip_ability_fire_ball_damage", "DOTA_Tooltip_ability_fire_ball_radius",
            "DOTA_Tooltip_modifier_burn", "DOTA_Tooltip_modifier_burn_Description",
            "DOTA_Tooltip_ability_item_torch", "DOTA_Tooltip_ability_item_torch_Description", "DOTA_Tooltip_ability_item_torch_Lore"
        };

        /// <summary>
        /// A new GUID gives each test instance its own path, but the folder is not created here.
        /// Every test must create it, because Dispose deletes it recursively and Directory.Delete
        /// throws when the directory is missing.
        /// </summary>
        private readonly String Addon = Path.Combine(Path.GetTempPath(), "addon" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            Directory.Delete(Addon, true);
        }

        private void Put(String relativePath, String text)
        {
            String path = Path.Combine(Addon, relativePath);
            // Creates any missing parent folders, so callers can pass nested paths such as
            // scripts/npc/….
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
        }

        private String Read(String relativePath)
        {
            // Reads the file as UTF-16 little-endian, which matches the FF FE byte order mark that
            // the tool is expected to write.
            return File.ReadAllText(Path.Combine(Addon, relativePath), Encoding.Unicode);
        }

        private void MakeAddon()
        {
            Put("scripts/npc/npc_abilities_custom.txt", Abilities);
            Put("scripts/npc/npc_items_custom.txt", Items);
            // The resource folder starts empty because the tool writes its language files there,
            // and the refusal test checks that it stays empty.
            Directory.CreateDirectory(Path.Combine(Addon, "resource"));
        }

        private String Run(String input)
        {
            // The exe path is quoted so that a base directory containing spaces still reaches mono
            // as a single argument.
            ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TokenCollector.exe") + "\"")
            {
                WorkingDirectory = Addon,
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                StandardOutputEncoding = Encoding.UTF8
            };
            // Asks Mono to map path case and separators, so the tool's own path spelling still
            // resolves on a case-sensitive file system.
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            // A UTF-8 locale keeps the Chinese console messages in the same encoding that
            // StandardOutputEncoding decodes.
            start.EnvironmentVariables["LANG"] = "C.UTF-8";
            using (Process process = Process.Start(start))
            {
                process.StandardInput.Write(input);
                // All answers are written up front and input is then closed. If the tool reads
                // more lines than the test supplies, it sees end of input instead of blocking.
                process.StandardInput.Close();
                // Standard output is drained before WaitForExit, so a full pipe buffer cannot
                // stall the child while the test waits.
                String output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                Assert.DoesNotContain("Exception", output);
                return output;
            }
        }

        private static void AssertEmptyTokens(String file)
        {
            foreach (String token in AllTokens)
            {
                // Expects two tabs of indentation, the quoted key, one or more tabs, an empty
                // quoted value, and an optional CR before the newline.
                Assert.Matches("\n\t\t\"" + token + "\"\t+\"\"\r?\n", file);
            }
        }

        [Fact]
        public void RefusesAFolderThatIsNoAddon()
        {
            // Without the abilities file, the tool should stop before the SChinese prompt and
            // write nothing.
            Put("scripts/npc/npc_items_custom.txt", Items);
            Directory.CreateDirectory(Path.Combine(Addon, "resource"));

            String output = Run("N\n");

            Assert.Contains("不存在需要收集的单位或者技能", output);
            Assert.DoesNotContain("是否需要同时处理addon_schinese", output);
            Assert.Empty(Directory.GetFileSystemEntries(Path.Combine(Addon, "resource")));
        }

        [Fact]
        public void AsksAgainUntilTheAnswerIsYOrN()
        {
            MakeAddon();

            // Both "yes" and the empty line are rejected, giving exactly two retry messages. The
            // lowercase "n" is then accepted and declines the SChinese file.
            String output = Run("yes\n\nn\n");

            Assert.Equal(2, Regex.Matches(output, "输入不正确，请重新选择").Count);
            Assert.True(File.Exists(Path.Combine(Addon, "resource/addon_english.txt")));
            Assert.False(File.Exists(Path.Combine(Addon, "resource/addon_schinese.txt")));
        }

        [Fact]
        public void MakesANewEnglishFileWithEveryToken()
        {
            MakeAddon();

            String output = Run("N\n");

            byte[] bytes = File.ReadAllBytes(Path.Combine(Addon, "resource/addon_english.txt"));
            Assert.Equal(new byte[] { 0xFF, 0xFE }, new[] { bytes[0], bytes[1] });
            String english = Read("resource/addon_english.txt");
            Assert.StartsWith("\"lang\"", english);
            Assert.Matches("\t\"Language\"\t+\"English\"", english);
            AssertEmptyTokens(english);
            Assert.DoesNotContain("var_type", english);
            // Exactly ten DOTA_Tooltip_ keys means no duplicates were written and no var_type key
            // became a token.
            Assert.Equal(AllTokens.Length, Regex.Matches(english, "DOTA_Tooltip_").Count);
            Assert.Contains("总共增加Tokens" + AllTokens.Length + "个", output);
        }

        [Fact]
        public void KeepsAnExistingEnglishFileAndAddsWhatItLacks()
        {
            MakeAddon();
            // Holds one token spelled exactly, one token differing only in case, a comment line,
            // and a trailing comment.
            String existing = "\"lang\"\n{\n\t\"Language\"\t\"English\"\n\t\"Tokens\"\n\t{\n\t\t// Abilities\n" +
                "\t\t\"DOTA_Tooltip_ability_fire_ball\"\t\"Fire Ball\" // main\n" +
                "\t\t\"dota_tooltip_modifier_BURN\"\t\"Burning\"\n\t}\n}\n";
            Put("resource/addon_english.txt", existing);

            String output = Run("n\n");

            String[] backups = Directory.GetFiles(Path.Combine(Addon, "resource"), "addon_english_bak*.txt");
            Assert.Single(backups);
            // The backup must hold the original text unchanged.
            Assert.Equal(existing, File.ReadAllText(backups[0]));
            String english = Read("resource/addon_english.txt");
            Assert.Matches("\n\t\t// Abilities\r?\n", english);
            // The trailing comment survives, but the space before // is not kept.
            Assert.Matches("\"DOTA_Tooltip_ability_fire_ball\"\t+\"Fire Ball\"// main", english);
            Assert.Matches("\"dota_tooltip_modifier_BURN\"\t+\"Burning\"", english);
            Assert.DoesNotContain("\"DOTA_Tooltip_modifier_burn\"", english);
            // Matching is case-insensitive, so the two existing keys count toward the ten and only
            // 10 − 2 = 8 are added.
            Assert.Equal(AllTokens.Length, Regex.Matches(english, "DOTA_Tooltip_", RegexOptions.IgnoreCase).Count);
            Assert.Contains("总共增加Tokens" + (AllTokens.Length - 2) + "个", output);
        }

        [Fact]
        public void WithYAlsoFillsTheSChineseFile()
        {
            MakeAddon();
            // Only the SChinese file exists beforehand, so it alone is expected to get a backup.
            Put("resource/addon_schinese.txt", "\"lang\"\n{\n\t\"Language\"\t\"SChinese\"\n\t\"Tokens\"\n\t{\n\t}\n}\n");

            String output = Run("Y\n");

            Assert.Single(Directory.GetFiles(Path.Combine(Addon, "resource"), "addon_schinese_bak*.txt"));
            String chinese = Read("resource/addon_schinese.txt");
            Assert.Matches("\t\"Language\"\t+\"SChinese\"", chinese);
            AssertEmptyTokens(chinese);
            AssertEmptyTokens(Read("resource/addon_english.txt"));
            // Ten tokens land in each of the two files, giving 20.
            Assert.Contains("总共增加Tokens" + 2 * AllTokens.Length + "个", output);
        }

        [Fact]
        public void KVParserReadsATreeUnderRoot()
        {
            // Covers a comment after a section name, a whole-line comment, a trailing comment, a
            // blank line, and a comment after a closing brace.
            Put("sample.txt", "\"lang\" // top\n{\n\t// note\n\t\"Language\"\t\"English\" // tail\n\n\t\"Tokens\"\n\t{\n\t} // end\n}\n");

            KeyValue root = KVParser.ParseKVFromFile(Path.Combine(Addon, "sample.txt"));

            // The parser wraps the file's top-level sections under a parent keyed "Root".
            Assert.Equal("Root", root.Key);
            KeyValue lang = Assert.Single(root.Children);
            Assert.Equal("lang", lang.Key);
            Assert.True(lang.IsSection);
            // Comment text is kept without the // marker but with its leading space.
            Assert.Equal(" top", lang.Comment);
            Assert.Equal(5, lang.Children.Count);
            Assert.True(lang.Children[0].IsEmpty);
            Assert.True(lang.Children[1].IsComment);
            Assert.Equal(" note", lang.Children[1].Comment);
            Assert.Equal("Language", lang.Children[2].Key);
            Assert.Equal("English", lang.Children[2].Value);
            Assert.Equal(" tail", lang.Children[2].Comment);
            KeyValue tokens = lang.Children[3];
            Assert.Equal("Tokens", tokens.Key);
            Assert.Same(lang, tokens.Parent);
            Assert.Equal(2, tokens.Children.Count);
            // The comment after Tokens' closing brace is stored as Tokens' second child, not on a
            // sibling.
            Assert.Equal(" end", tokens.Children[1].Comment);
            Assert.True(lang.Children[4].IsEmpty);
        }

        [Fact]
        public void KVParserGivesNullForAMissingFile()
        {
            // The folder is created only so that Dispose can delete it. A missing file yields null
            // instead of an exception.
            Directory.CreateDirectory(Addon);

            Assert.Null(KVParser.ParseKVFromFile(Path.Combine(Addon, "missing.txt")));
        }
    }
}
