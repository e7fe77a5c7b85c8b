/*
 * Replaces the text of tagged spans in a viewer's flow document: it first collects the first Run
 * of each span whose string Tag is a key in the substitutions, then writes the matching value into
 * each collected Run.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Documents;

namespace SharedLibrary
{
    public static class FlowDocumentExtensions
    {
        public static void UpdateFlowDocument(this FlowDocumentScrollViewer viewer, Dictionary<string,string> substitutions)
        {
            // Establish name/Run dictionary.  Doing this will save time since sometimes there are several @A% refs inside one paragraph.
            // Finding the right run each time would require reiterating the paragraph each time.
            if (viewer != null)
            {
                var document = viewer.Document;
                if (document != null)
                {
                    var tokenDictionary = new Dictionary<string, Run>();
                    foreach (var tBlock in document.Blocks)
                    {
                        // Each block must be a Paragraph; any other block type makes this cast
                        // throw, and only a paragraph's top-level inlines are searched.
                        var tParagraph = (Paragraph)tBlock;
                        foreach (var inline in tParagraph.Inlines)
                        {
                            var span = inline as Span;
                            if ((span != null) && (span.Tag is string))
                            {
                                var tag = (string)span.Tag;
                                if (substitutions.ContainsKey(tag))
                                {
                                    // The span's first inline must be a Run; a tag seen in several
                                    // spans keeps only the last span's Run. Example: substitutions
                                    // {"Total":"42"} sets that Run's Text to 42.
                                    tokenDictionary[tag] = (Run)span.Inlines.FirstInline;
                                }
                            }
                        }
                    }
                    foreach (var keyValuePair in tokenDictionary)
                    {
                        keyValuePair.Value.Text = substitutions[keyValuePair.Key];
                    }
                }
            }
        }
    }
}
