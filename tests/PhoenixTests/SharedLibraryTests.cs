/*
 * These are unit tests for shared library helpers: version ordering, error reporting with no
 * listener, a dictionary holding several values per key, parsing numbers with SI suffixes,
 * converting between seconds and DateTime, checking destination paths, user-added value options,
 * an event filter that merges bursts, and a command history. Most tests build their own objects.
 * ErrorReporter.Current and CommandHistory are reached through static members instead, so
 * CommandHistory's contents are set with RestoreSettings before anything is added.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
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
            // Fields compare as numbers, not text: 13 is greater than 9 in the last field,
            // although "13" sorts before "9" as a string.
            Assert.True(new VersionMoniker("0.0.1.13") > new VersionMoniker("0.0.1.9"));
            // An earlier field decides first, so a third field of 2 outranks 1 whatever the fourth
            // fields hold.
            Assert.True(new VersionMoniker("0.0.1.9") < new VersionMoniker("0.0.2.0"));
            // The ordering is strict, so equal versions are not greater than each other.
            Assert.False(new VersionMoniker("0.0.1.9") > new VersionMoniker("0.0.1.9"));
        }

        [Fact]
        public void VersionMonikerOrdersNoNullOrMalformedVersion()
        {
            var version = new VersionMoniker("1.2.3.4");
            var malformed = new VersionMoniker("abc");
            // A null or malformed version makes both comparisons false, so neither side is ordered
            // before the other.
            Assert.False(version > null);
            Assert.False(version < null);
            Assert.False(version > malformed);
            Assert.False(malformed < version);
        }

        [Fact]
        public void ErrorReporterThrowsTheReportWhenNobodyListens()
        {
            // With nobody listening, the formatted report is thrown as a NotSupportedException, so
            // "lost {0}" with 3 becomes "lost 3".
            var e = Assert.Throws<NotSupportedException>(() => ErrorReporter.Current.ReportError("lost {0}", 3));
            Assert.Contains("lost 3", e.Message);
            // Placeholder {1} has no second argument, so formatting fails; the thrown message then
            // says "Format exception" instead of a FormatException escaping.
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
            // Keys list "a" before "b" although "b" was added first.
            Assert.Equal(new[] { "a", "b" }, dictionary.Keys);
            // Merge appends the other dictionary's values to an existing key, so "b" holds 1 and
            // then 3.
            Assert.Equal(new[] { 1, 3 }, dictionary["b"]);
            // Removing the last value of "a" removes the key as well.
            dictionary.Remove("a", 2);
            Assert.False(dictionary.ContainsKey("a"));
            // Removing from a key that was never added throws instead of doing nothing.
            Assert.Throws<KeyNotFoundException>(() => dictionary.Remove("z", 1));
        }

        /// <summary>
        /// "m" scales by 0.001 and "k" by 1000, so "2m" gives 0.002 and "3k" gives 3000; a bare
        /// number is taken as it is.
        /// </summary>
        [Theory]
        [InlineData("2m", 0.002)]
        [InlineData("3k", 3000)]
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
        public void DoubleValueRefusesMalformedText(string text)
        {
            double value;
            string diagnostic;
            // Empty text and a suffix with no number both fail: the try form returns false with a
            // diagnostic, and the single-argument form throws FormatException.
            Assert.False(DoubleValue.ConvertWithSuffix(text, out value, out diagnostic));
            Assert.NotNull(diagnostic);
            Assert.Throws<FormatException>(() => DoubleValue.ConvertWithSuffix(text));
        }

        [Fact]
        public void SecondsAndDateTimeAreInverseToTheMicrosecond()
        {
            // 1234560 ticks is 0.123456 s, a whole number of microseconds, so the round trip must
            // return exactly the same DateTime.
            var time = new DateTime(2024, 3, 5, 14, 7, 31).AddTicks(1234560);
            Assert.Equal(time, time.ToSeconds().FromSeconds());
        }

        [Fact]
        public void DestinationPathnameNamesWhatStandsInTheWay()
        {
            // A fresh temporary folder means the existence checks meet only files this test
            // writes.
            string folder = Directory.CreateTempSubdirectory().FullName;
            try
            {
                string file = Path.Combine(folder, "log.csv");
                Assert.Equal(DestinationCreationErrors.DestinationFilenameMissing, DestinationPathname.Validate(""));
                // A path that ends in a separator names a folder but no file.
                Assert.Equal(DestinationCreationErrors.DestinationFilenameMissing, DestinationPathname.Validate(folder + Path.DirectorySeparatorChar));
                // A bare file name with no folder fails the folder check, as does a subfolder that
                // does not exist.
                Assert.Equal(DestinationCreationErrors.DestinationFolderMissing, DestinationPathname.Validate("log.csv"));
                Assert.Equal(DestinationCreationErrors.DestinationFolderMissing, DestinationPathname.Validate(Path.Combine(folder, "none", "log.csv")));
                Assert.Equal(DestinationCreationErrors.None, DestinationPathname.Validate(file));
                File.WriteAllText(file, "");
                Assert.Equal(DestinationCreationErrors.DestinationFileExists, DestinationPathname.Validate(file));
                // The unique name puts " (1)" between the base name and the extension.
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
            // ClearOriginals removes only what AddOriginal added, so the user's "2m" remains.
            options.ClearOriginals();
            Assert.Equal("2m", Assert.Single(options).Name);

            // The saved text follows a "header" element, which puts it at index 1, the index
            // passed to LoadAdditions.
            string[] saved = ("header;" + options.SaveAdditions()).Split(';');
            var loaded = new ValueOptions(null);
            loaded.LoadAdditions(saved, 1);
            // Loading the same additions twice still leaves a single option.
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
            // Interlocked counts responses that may come from the timer thread, and the event lets
            // the test wait for the answer.
            filter.Response += () => { Interlocked.Increment(ref responses); answered.Set(); };
            // The filter's own lock, held over the burst, keeps its timer from answering part of
            // it however slow the machine is.
            lock (typeof(MultipleEventFilter).GetField("gate", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(filter))
            {
                for (int i = 0; i < 5; i++)
                {
                    filter.Stimulus();
                }
            }
            // Waits up to five seconds for the timer to answer the burst.
            Assert.True(answered.Wait(5000));
            // All five in the one answer: no stimulus is left for another.
            Assert.Equal(5, filter.Count);
            // Exactly one response answers all five stimuli.
            Assert.Equal(1, responses);
        }

        [Fact]
        public void CommandHistoryKeepsEachNewCommandOnce()
        {
            // The history is text with one command per line. "CONF?" is already present and is not
            // added again, the empty command is ignored, and "*RST" is appended at the end.
            CommandHistory.RestoreSettings("*IDN?\nCONF?");
            CommandHistory.Add("CONF?");
            CommandHistory.Add("");
            CommandHistory.Add("*RST");
            Assert.Equal("*IDN?\nCONF?\n*RST", CommandHistory.SaveSettings());
        }
    }
}
