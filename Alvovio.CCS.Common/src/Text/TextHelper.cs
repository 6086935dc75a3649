using System;
using System.Text;

namespace Alvovio.CCS.Common.Text
{
   public static class TextHelper
    {
        /// <summary>
        /// Writes the indent for the current line, then starts a new line. After the first line,
        /// the width no longer subtracts firstLineIndent.
        /// </summary>
        private static void CommitLineToBlock(int width, int leftMargin, int rightMargin, int firstLineIndent, StringBuilder sbBlock, ref StringBuilder sbLine, ref bool inFirstLine, out int blockwidth)
        {
            if (inFirstLine)
            {
                sbBlock.Append(' ', leftMargin + firstLineIndent);
            }
            else
            {
                sbBlock.Append(' ', leftMargin);
            }

            sbBlock.AppendLine(sbLine.ToString());
            sbLine = new StringBuilder();
            inFirstLine = false;
            blockwidth = width - leftMargin - rightMargin;
        }

        /// <summary>
        /// The width used when the console reports none, as Console.BufferWidth does under Mono
        /// when output is not a terminal.
        /// </summary>
        public const int DefaultWidth = 80;

        /// <summary>
        /// Same as the five-argument form with a right margin of one column and no first-line
        /// indent.
        /// </summary>
        public static string FormatTextForConsole(string text, int width, int leftMargin)
        {
            return FormatTextForConsole(text, width, leftMargin, 1, 0);
        }

        public static string FormatTextForConsole(string text, int width, int leftMargin, int rightMargin, int firstLineIndent)
        {
            StringBuilder sbBlock = new StringBuilder();

            if (width <= 0)
            {
                width = DefaultWidth;
            }

            // Check for some goofy numbers
            if (leftMargin + firstLineIndent < 0)
            {
                // Clamps the first-line indent so the first line's left margin is never negative.
                firstLineIndent = -leftMargin;
            }
            // Keeps at least one usable column on the first line. For example, width 80, margins
            // 70 and 5 give an indent of at most 4.
            if (leftMargin + firstLineIndent > width - rightMargin - 1)
            {
                firstLineIndent = width - leftMargin - rightMargin - 1;
            }

            // Use these variables to track what we've written
            bool inFirstLine = true;
            int blockwidth = width - leftMargin - rightMargin - firstLineIndent;

            // We have to account for 2 kinds of newlines - Windows and Unix style
            text = text.Replace("\r\n", "\n");
            // Splitting on both '\r' and '\n' also handles old Mac-style breaks. Blank lines come
            // through as empty entries.
            string[] paragraphs = text.Split("\r\n".ToCharArray());
            foreach (string str in paragraphs)
            {
                // Empty paragraphs add a blank line without indenting, and inFirstLine is left
                // unchanged.
                if (str.Length == 0)
                {
                    // If there is no text then we need to print a new line so we get an updated output
                    sbBlock.AppendLine();
                    continue;
                }

                StringBuilder sbLine = new StringBuilder(width);
                // Split the text into individual words
                string[] strArray = str.Split(" ".ToCharArray(), StringSplitOptions.None);
                
                bool bFirst = true; // first word of the paragraph does not require space separator
                foreach (string word in strArray)
                {
                    string tempWord = word;
                    // Check to see if the new line will exceed the joint of the current line.
                    // If it will, finish the current line and append the line to our block.
                    // Then start a new line of text.
                    if ((sbLine.Length + tempWord.Length + 1 > blockwidth) && sbLine.Length > 0)
                    {
                        CommitLineToBlock(width, leftMargin, rightMargin, firstLineIndent, sbBlock, ref sbLine, ref inFirstLine, out blockwidth);
                        bFirst = true;
                    }
                    // A word wider than a whole line is cut into line-width pieces. A width of 0
                    // or less would repeat forever, because Substring(0) takes nothing.
                    while (sbLine.Length == 0 && tempWord.Length > blockwidth)
                    {
                        sbLine.Append(tempWord.Substring(0, blockwidth));
                        tempWord = tempWord.Substring(blockwidth);
                        CommitLineToBlock(width, leftMargin, rightMargin, firstLineIndent, sbBlock, ref sbLine, ref inFirstLine, out blockwidth);
                        bFirst = true;
                    }

                    if (!bFirst)
                    {
                        sbLine.Append(" ");
                    }
                    sbLine.Append(tempWord);
                    bFirst = false;
                }

                // If we still have information that hasnt been written because it is less than the width of the screen or more text needs to be appended to it, add it now.
                if (sbLine.Length > 0)
                {
                    // Each paragraph ends with its own commit, so paragraphs never share a line.
                    CommitLineToBlock(width, leftMargin, rightMargin, firstLineIndent, sbBlock, ref sbLine, ref inFirstLine, out blockwidth);
                }
            }

            // Return our block of text
            return sbBlock.ToString().TrimEnd(Array.Empty<char>());
        }
    }
}
