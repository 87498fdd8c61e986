/*
 * Scans a parsed ability or item file and adds any missing tooltip keys to the shared
 * EnglishTokens list and, when CreateChinese is set, to SChineseTokens. For each entry inside the
 * file's top-level sections it builds the name, description and lore keys, one key per
 * AbilitySpecial entry and two per named modifier. It then checks each key against the lists
 * case-insensitively and appends the absent ones with an empty value. Main must load both lists
 * before this runs. Since both calls share the lists, a key added from abilities is not added
 * again from items, and CollectedTokensCount sums additions across all calls and both languages.
 */
using KVLib;
using System;
using System.Linq;

namespace TokenCollector
{
    partial class Program
    {
        /// <summary>
        /// Incremented once per added entry per language, so one new key adds 2 when Chinese is
        /// also produced.
        /// </summary>
        private static int CollectedTokensCount = 0;
        private static void CollectAbilityTokens(String filePath)
        {
            Console.WriteLine("正在读取技能Tokens");
            KeyValue AbilityKV = KVParser.ParseKVFromFile(filePath);
            // A null parse result ends this file's scan with nothing added.
            if (AbilityKV == null)
                return;
            foreach (KeyValue kv1 in AbilityKV.Children)
            {
                // Only top-level entries that contain children are treated as holding abilities;
                // the printed count is of their direct children, including any without children
                // that are skipped below.
                if (kv1.HasChildren)
                {
                    Console.WriteLine(String.Format("成功读取{0}个技能/物品", kv1.Children.Count));
                    foreach (KeyValue kv2 in kv1.Children)
                    {
                        if (!kv2.HasChildren)
                            continue;
                        // Name, description and lore keys are fixed at slots 0-2 of AbilityTokens;
                        // specials start at slot 3.
                        String Name = String.Format("DOTA_Tooltip_ability_{0}", kv2.Key);
                        String Lore = String.Format("DOTA_Tooltip_ability_{0}_Lore", kv2.Key);
                        String Description = String.Format("DOTA_Tooltip_ability_{0}_Description", kv2.Key);
                        String[] AbilityTokens = new String[3];
                        // Starts with one null slot, so an ability with no modifiers still has an
                        // array that the merge below can walk and skip.
                        String[] ModifierTokens = new String[1];
                        foreach (KeyValue kv3 in kv2.Children)
                        {
                            if (kv3.Key == null || !kv3.HasChildren)
                                continue;

                            if (kv3.Key.ToLower().Trim() == "abilityspecial" && kv3.Children.Count > 0)
                            {
                                // Sized one slot per special entry plus the three fixed keys;
                                // each entry gives one key, from its first key that is not var_type.
                                AbilityTokens = new String[kv3.Children.Count + 3];
                                int index = 3;
                                foreach (KeyValue special in kv3.Children)
                                {
                                    foreach (KeyValue kv4 in special.Children)
                                    {
                                        if (kv4.Key == null)
                                            continue;
                                        if (kv4.Key.Trim().ToLower() == "var_type")
                                            continue;
                                        AbilityTokens[index] = String.Format("DOTA_Tooltip_ability_{0}_{1}", kv2.Key, kv4.Key);
                                        index++;
                                        break;
                                    }
                                }
                            }
                            if (kv3.Key.ToLower().Trim() == "modifiers" && kv3.Children.Count > 0)
                            {
                                // Two slots per modifier, the name and then the name plus
                                // _Description; a modifier with no key leaves its pair null, which
                                // the merge below drops.
                                ModifierTokens = new String[kv3.Children.Count * 2];
                                int modifierIndex = 0;

                                foreach (KeyValue modifier in kv3.Children)
                                {
                                    if (modifier.Key == "" || modifier.Key == null)//May happen. modifier section has no key. It's valid
                                        continue;
                                    ModifierTokens[modifierIndex] = String.Format("DOTA_Tooltip_{0}", modifier.Key);
                                    ModifierTokens[modifierIndex + 1] = ModifierTokens[modifierIndex] + "_Description";
                                    modifierIndex = modifierIndex + 2;
                                }

                            }
                        }
                        AbilityTokens[0] = Name;
                        AbilityTokens[1] = Description;
                        AbilityTokens[2] = Lore;

                        // Sized to hold both arrays; null slots are skipped, so the real keys pack
                        // at the front and any unused tail stays null. For example, 3 fixed keys,
                        // 2 specials and 1 modifier fill all 7 of 7 slots.
                        String[] Tokens = new String[AbilityTokens.Length + ModifierTokens.Length];
                        int tokenCount = 0;
                        foreach (String str in AbilityTokens)
                        {
                            if (str == null)
                                continue;
                            Tokens[tokenCount] = str;
                            tokenCount++;
                        }
                        foreach (String str in ModifierTokens)
                        {
                            if (str == null)
                                continue;
                            Tokens[tokenCount] = str;
                            tokenCount++;
                        }
                        foreach (String str in Tokens)
                        {
                            if (str == null || str.Trim() == "")
                                continue;
                            // Matching trims and lowercases both sides, so an existing key that
                            // differs only in case or surrounding spaces counts as present.
                            bool existEngInAddon = false;
                            bool existChnInAddon = false;
                            // The scan covers the whole list each time, including keys added
                            // earlier in this run, which stops duplicates within a file and across
                            // files.
                            foreach (KeyValue keyEng in EnglishTokens)
                            {
                                if (keyEng.Key == null || str == null)
                                    continue;
                                if (keyEng.Key.ToLower().Trim() == str.ToLower().Trim())
                                    existEngInAddon = true;
                            }
                            if (CreateChinese)
                            {
                                foreach (KeyValue keyChn in SChineseTokens)
                                {
                                    if (keyChn.Key == null || str == null)
                                        continue;
                                    if (keyChn.Key.ToLower().Trim() == str.ToLower().Trim())
                                        existChnInAddon = true;
                                }
                            }

                            if (!existEngInAddon)
                            {
                                // The new entry has an empty value rather than null, so Write
                                // emits it as a leaf with an empty quoted value, not as a section.
                                KeyValue newInKeyValue = new KeyValue(str, "");
                                Console.WriteLine("添加不存在的英文字段 #" + str);
                                EnglishTokens.Add(newInKeyValue);
                                CollectedTokensCount++;
                            }
                            if (CreateChinese && !existChnInAddon)
                            {
                                KeyValue newInKeyValue = new KeyValue(str, "");
                                Console.WriteLine("添加不存在的中文字段 #" + str);
                                SChineseTokens.Add(newInKeyValue);
                                CollectedTokensCount++;
                            }
                        }
                    }
                }
            }
        }
    }
}
