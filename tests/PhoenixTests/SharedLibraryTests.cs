using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using SharedLibrary;
using Xunit;

namespace PhoenixTests
{
    public class SharedLibraryTests
    {
        [Fact]
        public void VersionMonikerOrdersVersionsByNumber()
        {
            Assert.True(new VersionMoniker("0.0.1.13") > new VersionMoniker("0.0.1.9"));
            Assert.True(new VersionMoniker("0.0.1.9") < new VersionMoniker("0.0.2.0"));
            Assert.False(new VersionMoniker("0.0.1.9") > new VersionMoniker("0.0.1.9"));
        }

        [Fact]
        public void VersionMonikerOrdersNoNullOrMalformedVersion()
        {
            var version = new VersionMoniker("1.2.3.4");
            var malformed = new VersionMoniker("abc");
            Assert.False(version > null);
            Assert.False(version < null);
            Assert.False(version > malformed);
            Assert.False(malformed < version);
            Assert.Equal("abc", malformed.ToString());
            Assert.Equal("", new VersionMoniker(null).ToString());
        }

        [Fact]
        public void TranscriptBufferKeepsLinesUntilCleared()
        {
            var buffer = new TranscriptBuffer();
            var added = new List<string>();
            buffer.TextAdded += (sender, text) => added.Add(text);
            buffer.Add("*IDN?");
            buffer.Add("reply");
            Assert.Equal("*IDN?\nreply\n", buffer.Contents);
            Assert.Equal(new[] { "*IDN?", "reply" }, added);
            buffer.Clear();
            Assert.Equal("", buffer.Contents);
        }

        [Fact]
        public void ErrorReporterHandsTheReportToItsListeners()
        {
            string format = null;
            object[] args = null;
            ReportError listener = (f, a) => { format = f; args = a; };
            ErrorReporter.Current.ErrorReporters += listener;
            try
            {
                ErrorReporter.Current.ReportError("lost {0}", 3);
            }
            finally
            {
                ErrorReporter.Current.ErrorReporters -= listener;
            }
            Assert.Equal("lost {0}", format);
            Assert.Equal(new object[] { 3 }, args);
        }

        [Fact]
        public void ErrorReporterThrowsTheReportWhenNobodyListens()
        {
            var e = Assert.Throws<NotSupportedException>(() => ErrorReporter.Current.ReportError("lost {0}", 3));
            Assert.Contains("lost 3", e.Message);
            e = Assert.Throws<NotSupportedException>(() => ErrorReporter.Current.ReportError("lost {1}", 3));
            Assert.Contains("Format exception", e.Message);
        }

        [Fact]
        public void MultiDictionaryGathersValuesAndDropsEmptiedKeys()
        {
            var dictionary = new MultiDictionary<int>();
            dictionary.Add("b", 1);
            dictionary.Append("a", new List<int> { 2 });
            var other = new MultiDictionary<int>();
            other.Add("b", 3);
            dictionary.Merge(other);
            Assert.Equal(new[] { "a", "b" }, dictionary.Keys);
            Assert.Equal(new[] { 1, 3 }, dictionary["b"]);
            dictionary.Remove("a", 2);
            Assert.False(dictionary.ContainsKey("a"));
            Assert.Throws<KeyNotFoundException>(() => dictionary.Remove("z", 1));
        }

        [Theory]
        [InlineData("2m", 0.002)]
        [InlineData("3k", 3000)]
        [InlineData(" 5 M ", 5e6)]
        [InlineData("7", 7)]
        public void DoubleValueReadsSiSuffixes(string text, double expected)
        {
            double value;
            string diagnostic;
            Assert.True(DoubleValue.ConvertWithSuffix(text, out value, out diagnostic));
            Assert.Equal(expected, value);
            Assert.Null(diagnostic);
        }

        [Theory]
        [InlineData("")]
        [InlineData("m")]
        [InlineData("2x")]
        [InlineData("2mm")]
        public void DoubleValueRefusesMalformedText(string text)
        {
            double value;
            string diagnostic;
            Assert.False(DoubleValue.ConvertWithSuffix(text, out value, out diagnostic));
            Assert.NotNull(diagnostic);
            Assert.Throws<FormatException>(() => DoubleValue.ConvertWithSuffix(text));
        }

        [Fact]
        public void SecondsAndDateTimeAreInverseToTheMicrosecond()
        {
            var time = new DateTime(2024, 3, 5, 14, 7, 31).AddTicks(1234560);
            Assert.Equal(time, time.ToSeconds().FromSeconds());
        }

        [Fact]
        public void DestinationPathnameNamesWhatStandsInTheWay()
        {
            string folder = Directory.CreateTempSubdirectory().FullName;
            try
            {
                string file = Path.Combine(folder, "log.csv");
                Assert.Equal(DestinationCreationErrors.DestinationFilenameMissing, DestinationPathname.Validate(""));
                Assert.Equal(DestinationCreationErrors.DestinationFilenameMissing, DestinationPathname.Validate(folder + Path.DirectorySeparatorChar));
                Assert.Equal(DestinationCreationErrors.DestinationFolderMissing, DestinationPathname.Validate("log.csv"));
                Assert.Equal(DestinationCreationErrors.DestinationFolderMissing, DestinationPathname.Validate(Path.Combine(folder, "none", "log.csv")));
                Assert.Equal(DestinationCreationErrors.None, DestinationPathname.Validate(file));
                File.WriteAllText(file, "");
                Assert.Equal(DestinationCreationErrors.DestinationFileExists, DestinationPathname.Validate(file));
                Assert.Equal(Path.Combine(folder, "log (1).csv"), DestinationPathname.GenerateUniqueFilename(file));
                // The folder check leaves no file behind.
                Assert.Single(Directory.GetFiles(folder));
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void ValueOptionsKeepAndReloadOnlyTheUsersAdditions()
        {
            var options = new ValueOptions(null);
            options.AddOriginal(new ValueOption(1, "1"));
            options.Add(new ValueOption(0.002, "2m"));
            options.ClearOriginals();
            Assert.Equal("2m", Assert.Single(options).Name);

            string[] saved = ("header;" + options.SaveAdditions()).Split(';');
            var loaded = new ValueOptions(null);
            loaded.LoadAdditions(saved, 1);
            loaded.LoadAdditions(saved, 1);
            var option = Assert.Single(loaded);
            Assert.Equal(0.002, option.Value);
            Assert.Equal("2m", option.Name);
        }

        [Fact]
        public void MultipleEventFilterAnswersABurstOnce()
        {
            var filter = new MultipleEventFilter(50);
            int responses = 0;
            var answered = new ManualResetEventSlim();
            filter.Response += () => { Interlocked.Increment(ref responses); answered.Set(); };
            for (int i = 0; i < 5; i++)
            {
                filter.Stimulus();
            }
            Assert.True(answered.Wait(5000));
            Thread.Sleep(200);
            Assert.Equal(1, responses);
            Assert.Equal(5, filter.Count);
        }

        [Fact]
        public void CommandHistoryKeepsEachNewCommandOnce()
        {
            CommandHistory.RestoreSettings("*IDN?\nCONF?");
            CommandHistory.Add("CONF?");
            CommandHistory.Add("");
            CommandHistory.Add("*RST");
            Assert.Equal("*IDN?\nCONF?\n*RST", CommandHistory.SaveSettings());
        }
    }
}
