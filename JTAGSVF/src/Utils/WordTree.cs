using System;

namespace Utils.WordTree
{
    /// <summary>
    /// A tree of words over a fixed alphabet, each word stored with an index. Contains reads a
    /// word from a DataBuffer and returns its index.
    /// </summary>
    public class WordTree
    {
        private class Node
        {
            public Node[] Children;
            public int Index = -1;
        }

        private char[] alphabet;
        private Node root = new Node();

        public WordTree(char[] alphabet)
        {
            this.alphabet = alphabet;
        }

        /// <summary>
        /// Stores the word under the given index. Characters outside the alphabet are refused.
        /// </summary>
        public void Insert(string word, int index)
        {
            Node node = root;
            foreach (char c in word)
            {
                int slot = Array.IndexOf(alphabet, c);
                if (slot < 0)
                    throw new ArgumentException("Character '" + c + "' is not in the alphabet.", "word");
                if (node.Children == null)
                    node.Children = new Node[alphabet.Length];
                if (node.Children[slot] == null)
                    node.Children[slot] = new Node();
                node = node.Children[slot];
            }
            node.Index = index;
        }

        /// <summary>
        /// Skips one character of charsBefore, then reads a word up to one of endChars (-1 is the
        /// end of the buffer). On a match the buffer is left at the end character and the word's
        /// index is returned; otherwise the buffer is put back where it was and -1 is returned.
        /// </summary>
        public int Contains(DataBuffer.DataBuffer buffer, int[] charsBefore, int[] endChars)
        {
            int start = buffer.Tell;
            Node node = root;

            if (Array.IndexOf(charsBefore, buffer.Peek()) >= 0)
                buffer.GetByte();

            while (Array.IndexOf(endChars, buffer.Peek()) < 0)
            {
                int slot = Array.IndexOf(alphabet, (char)buffer.Peek());
                if (buffer.Peek() == -1 || slot < 0 || node.Children == null || node.Children[slot] == null)
                {
                    node = null;
                    break;
                }
                buffer.GetByte();
                node = node.Children[slot];
            }

            if (node == null || node.Index < 0)
            {
                buffer.Seek(start, System.IO.SeekOrigin.Begin);
                return -1;
            }
            return node.Index;
        }
    }
}
