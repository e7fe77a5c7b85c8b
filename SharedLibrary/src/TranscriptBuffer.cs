using System;
using System.Text;

namespace SharedLibrary
{
    public delegate void TextAddedHandler(object sender, string text);

    /// <summary>
    /// A transcript kept as lines of text. Lines may be added from any thread; TextAdded is raised
    /// on the thread that adds the line.
    /// </summary>
    public class TranscriptBuffer
    {
        private readonly StringBuilder contents = new StringBuilder();

        public event TextAddedHandler TextAdded;

        public string Contents
        {
            get
            {
                lock (contents)
                {
                    return contents.ToString();
                }
            }
        }

        public void Add(string line)
        {
            lock (contents)
            {
                contents.Append(line).Append('\n');
            }
            TextAdded?.Invoke(this, line);
        }

        public void Clear()
        {
            lock (contents)
            {
                contents.Clear();
            }
        }
    }
}
