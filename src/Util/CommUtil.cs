/*
 * GetMaxVersion parses each distribution's Version string and returns the largest value.
 * FixInvalidEntries rewrites a zip into a new file, dropping directory entries (names ending in
 * "/") that claim a nonzero length. It copies the content of every other file entry unchanged.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using AlriVex.Models;
using AlriVex.Exceptions;

namespace AlriVex.Util
{
    public class CommUtil
    {

        public static Version GetMaxVersion(List<Distribution> distributions)
        {
            // The Version constructor throws on a malformed string; comparison is numeric, so
            // "1.10.0" beats "1.9.0".
            var versions = distributions.Select(it => new Version(it.Version)).ToList();
            // Max over an empty list of Version, a reference type, returns null rather than
            // throwing.
            var max = versions.Max();
            return max;
        }
        
        public static void FixInvalidEntries(string sourceZip, string fixedZip) {
            using (var sourceStream = File.OpenRead(sourceZip))
            using (var archive = new ZipArchive(sourceStream, ZipArchiveMode.Read)) {
                // File.Create overwrites any existing file at fixedZip.
                using (var targetStream = File.Create(fixedZip))
                using (var fixedArchive = new ZipArchive(targetStream, ZipArchiveMode.Create)) {
                    foreach (var entry in archive.Entries) {
                        // A name ending in "/" with data attached is a malformed directory entry
                        // and is left out.
                        if (entry.FullName.EndsWith("/") && entry.Length > 0) {
                            Console.WriteLine("跳过非法目录 entry: " + entry.FullName);
                            continue;
                        }

                        // Directory entries are recreated empty; only file entries get their bytes
                        // copied below.
                        var fixedEntry = fixedArchive.CreateEntry(entry.FullName);
                        if (!entry.FullName.EndsWith("/")) {
                            using (var sourceEntryStream = entry.Open())
                            using (var targetEntryStream = fixedEntry.Open()) {
                                sourceEntryStream.CopyTo(targetEntryStream);
                            }
                        }
                    }
                }
            }
        }
    }
}
