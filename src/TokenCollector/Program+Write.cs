/*
 * Serializes a KeyValue tree into the quoted key-value text layout and writes it out. WriteToFile
 * collects lines by calling Write from depth zero, then writes them as UTF-16 text. Write recurses
 * into each child that has children, one tab deeper, and closes every level with a brace.
 */
using KVLib;
using System;
using System.Collections.Generic;
using System.Text;

namespace TokenCollector
{
    partial class Program
    {
        public static void WriteToFile(KeyValue kvs, String filePath)
        {
            List<String> lines = new List<String>();
            Write(kvs, lines, 0);

            // Opened in append mode, so the caller removes any old file first to get a fresh file
            // rather than appended text.
            using (System.IO.StreamWriter file = new System.IO.StreamWriter(filePath, true, Encoding.Unicode))
            {
                foreach (string line in lines)
                {
                    file.WriteLine(line);
                }
            }
        }

        public static void Write(KeyValue kvs, List<String> lines, int numOfTabs)
        {
            if (kvs.IsSection)
            {
                lines.Add(GetTabs(numOfTabs) + "\"" + kvs.Key + "\"");
                lines.Add(GetTabs(numOfTabs) + "{");
            }

            foreach (KeyValue child in kvs.Children)
            {
                // An empty node becomes a blank line and is neither printed as an entry nor
                // recursed into.
                if (child.IsEmpty)
                {
                    lines.Add("");
                }

                // Comments set on a section node itself are not emitted here, only those of
                // comment nodes and leaves.
                if (child.IsComment)
                {
                    lines.Add(GetTabs(numOfTabs + 1) + "//" + child.Comment);
                }
                else if (!child.IsSection && !child.IsEmpty)
                {
                    // Pads so values line up near column 80 at tab width 4; e.g. a 10-char key
                    // gives 20 - (12/4) = 17 tabs, and long keys are clamped to one tab.
                    int numOfTabs2 = 20 - (child.Key.Length + 2) / 4;
                    if (numOfTabs2 <= 0) {
                        numOfTabs2 = 1;
                    }
                    lines.Add(GetTabs(numOfTabs + 1) + "\"" + child.Key + "\"" + GetTabs(numOfTabs2) + "\"" + child.Value + "\"" + (child.Comment == null ? "" : ("//" + child.Comment)));
                }

                if (child.Children.Count > 0 && !child.IsEmpty)
                {
                    numOfTabs++;
                    Write(child, lines, numOfTabs);
                    numOfTabs--;
                }
            }

            lines.Add(GetTabs(numOfTabs) + "}");
        }

        /// <summary>
        /// Returns an empty string for a count of zero or less.
        /// </summary>
        private static String GetTabs(int numOfTabs)
        {
            String retStr = "";
            for (int i = 0; i < numOfTabs; i++)
                retStr += "\t";
            return retStr;
        }
    }
}
