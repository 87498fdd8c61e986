/*
 * Runs the collector from an addon folder used as the working directory. It asks whether to also
 * build the simplified Chinese file, backs up or creates each language file, parses it and keeps a
 * reference to the list under its Tokens section. CollectAbilityTokens then adds missing keys from
 * the ability and item files into those lists. Finally each file is rebuilt as a lang section
 * holding a Language entry and the merged tokens, and the old file is deleted before the new one
 * is written. The language files are touched only when the ability file exists, and any exception
 * is printed and ends the run.
 */
using KVLib;
using System;
using System.Collections.Generic;

namespace TokenCollector
{
    partial class Program
    {
        /// <summary>
        /// Set once from the Y/N answer and read by CollectAbilityTokens to decide whether
        /// SChineseTokens is checked and filled.
        /// </summary>
        private static bool CreateChinese;
        private static KeyValue AddonEnglishKV;
        private static KeyValue AddonSChineseKV;

        /// <summary>
        /// Template written when the file is missing, so the parse below still finds an empty
        /// Tokens section.
        /// </summary>
        private static String[] EmptyEnglishFile = 
        {
            "\"lang\"" ,
            "{" ,
            "\"Language\"    \"English\"",
            "\"Tokens\"",
            "{",
            "}",
            "}"
        };

        private static String[] EmptySChineseFile =
        {
            "\"lang\"" ,
            "{" ,
            "\"Language\"    \"SChinese\"",
            "\"Tokens\"",
            "{",
            "}",
            "}"
        };

        /// <summary>
        /// Replaced by the parsed Tokens list when one is found; otherwise this empty list collects
        /// the new keys on its own.
        /// </summary>
        private static List<KeyValue> EnglishTokens = new List<KeyValue>();
        private static List<KeyValue> SChineseTokens = new List<KeyValue>();
        static void Main(string[] args)
        {
            try
            {
                Console.WriteLine("*******DOTA2 Tokens Collector *******");
                Console.WriteLine("*******      By SolteRia     *******");
                // Continues if either the abilities file or the units file exists, though the
                // language work below needs the abilities file.
                if (!System.IO.File.Exists(Environment.CurrentDirectory + FileStructure.AbilityCustom) && !System.IO.File.Exists(Environment.CurrentDirectory + FileStructure.UnitsCustom))
                {
                    Console.WriteLine("不存在需要收集的单位或者技能\n请确认你已经将本程序放置到你的Addon文件夹中！");
                    Console.ReadKey();
                    return;
                }
                Console.WriteLine("本程序将自动收集所有的技能和物品的Tokens\n将会自动创建addon_english.txt\n请问是否需要同时处理addon_schinese？（Y/N）");
                string input = Console.ReadLine();
                // Accepts y or n in either case and asks again for anything else.
                while (input.ToUpper() != "Y" && input.ToUpper() != "N")
                {
                    Console.WriteLine("输入不正确，请重新选择");
                    input = Console.ReadLine();
                }
                CreateChinese = input.ToUpper() == "Y";
                Console.Clear();
                if (System.IO.File.Exists(Environment.CurrentDirectory + FileStructure.AbilityCustom))
                {

                    DateTime time = DateTime.Now;
                    // Fields are joined without padding, so January 23 at 4:05:06.007 gives
                    // 1234567; File.Copy throws if a backup of that name already exists.
                    String currentDateTime = time.Month.ToString() + time.Day.ToString() + time.Hour.ToString() + time.Minute.ToString() + time.Second.ToString() + time.Millisecond.ToString();

                    /** addon_english **/
                    if (!System.IO.File.Exists(Environment.CurrentDirectory + @"\resource\addon_english.txt"))
                    {
                        // The created stream is closed at once so that WriteAllLines can open the
                        // same path.
                        System.IO.File.Create(Environment.CurrentDirectory + @"\resource\addon_english.txt").Close();
                        System.IO.File.WriteAllLines(Environment.CurrentDirectory + @"\resource\addon_english.txt", EmptyEnglishFile);
                    }
                    else
                    {
                        System.IO.File.Copy(Environment.CurrentDirectory + @"\resource\addon_english.txt", Environment.CurrentDirectory + @"\resource\addon_english_bak" + currentDateTime + ".txt");
                        Console.WriteLine("文件已经存在，备份为：" + Environment.CurrentDirectory + @"\resource\addon_english_bak" + currentDateTime + ".txt");
                        Console.WriteLine("按任意键继续...");
                        Console.ReadKey();
                    }

                    /** schinese **/
                    if (CreateChinese)
                    {
                        if (!System.IO.File.Exists(Environment.CurrentDirectory + @"\resource\addon_schinese.txt"))
                        {
                            System.IO.File.Create(Environment.CurrentDirectory + @"\resource\addon_schinese.txt").Close();
                            System.IO.File.WriteAllLines(Environment.CurrentDirectory + @"\resource\addon_schinese.txt", EmptySChineseFile);
                        }
                        else
                        {
                            System.IO.File.Copy(Environment.CurrentDirectory + @"\resource\addon_schinese.txt", Environment.CurrentDirectory + @"\resource\addon_schinese_bak" + currentDateTime + ".txt");
                            Console.WriteLine("文件已经存在，备份为：" + Environment.CurrentDirectory + @"\resource\addon_schinese_bak" + currentDateTime + ".txt");
                            Console.WriteLine("按任意键继续...");
                            Console.ReadKey();
                        }
                    }

                    AddonEnglishKV = KVParser.ParseKVFromFile(Environment.CurrentDirectory + @"\resource\addon_english.txt");
                    // Searches the children of every top-level section for a key named tokens in
                    // any case; the last match wins, and its list is used directly, so additions
                    // also land in the parsed tree.
                    foreach (KeyValue kv1 in AddonEnglishKV.Children)
                    {
                        if (!kv1.HasChildren)
                            continue;
                        foreach (KeyValue kv2 in kv1.Children)
                        {
                            if (kv2.Key == null)
                                continue;
                            if (kv2.Key.ToLower().Trim() == "tokens")
                                EnglishTokens = kv2.Children;
                        }
                    }

                    if (CreateChinese)
                    {
                        AddonSChineseKV = KVParser.ParseKVFromFile(Environment.CurrentDirectory + @"\resource\addon_schinese.txt");
                        foreach (KeyValue kv1 in AddonSChineseKV.Children)
                        {
                            if (!kv1.HasChildren)
                                continue;
                            foreach (KeyValue kv2 in kv1.Children)
                            {
                                if (kv2.Key == null)
                                    continue;
                                if (kv2.Key.ToLower().Trim() == "tokens")
                                    SChineseTokens = kv2.Children;
                            }
                        }
                    }
                    // A null parse result for either file only skips that file; additions from the
                    // other file are still written.
                    CollectAbilityTokens(Environment.CurrentDirectory + FileStructure.AbilityCustom);
                    CollectAbilityTokens(Environment.CurrentDirectory + FileStructure.ItemsCustom);


                    // A fresh root is built, so only the Tokens entries carry over from the old
                    // file; the comment passed here is not written, because Write emits no
                    // comments for section nodes.
                    KeyValue langEnglish = new KeyValue("lang", null, "These tokens are auto collect by Tokens Collector.");
                    KeyValue langSChinese = new KeyValue("lang", null, "These tokens are auto collect by Tokens Collector.");
                    KeyValue english = new KeyValue("Language", "English");
                    KeyValue sChinese = new KeyValue("Language", "SChinese");
                    KeyValue tokensEnglish = new KeyValue("Tokens");
                    KeyValue tokensSChinese = new KeyValue("Tokens");


                    foreach (KeyValue KVInner in EnglishTokens)
                    {
                        tokensEnglish.Children.Add(KVInner);
                    }

                    langEnglish.Children.Add(english);
                    langEnglish.Children.Add(tokensEnglish);
                    if (CreateChinese)
                    {
                        foreach (KeyValue KVInner in SChineseTokens)
                        {
                            tokensSChinese.Children.Add(KVInner);
                        }
                        langSChinese.Children.Add(sChinese);
                        langSChinese.Children.Add(tokensSChinese);
                    }
                    // Deleting first makes WriteToFile, which appends, start from an empty file;
                    // when the file already existed, the backup made above keeps its prior
                    // contents.
                    System.IO.File.Delete(Environment.CurrentDirectory + @"\resource\addon_english.txt");
                    if (CreateChinese)
                        System.IO.File.Delete(Environment.CurrentDirectory + @"\resource\addon_schinese.txt");
                    WriteToFile(langEnglish, Environment.CurrentDirectory + @"\resource\addon_english.txt");
                    if (CreateChinese)
                        WriteToFile(langSChinese, Environment.CurrentDirectory + @"\resource\addon_schinese.txt");
                    Console.WriteLine("已完成读取！！！总共增加Tokens" + CollectedTokensCount + "个！！");
                    Console.WriteLine("按任意键退出...");
                    Console.ReadKey();
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }
        }
    }
}
