/*
 * Finds unused numbers and names: the lowest free positive number, a string made unique by a "
 * (n)" suffix, and a project name whose file does not yet exist in a folder.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace FenriRix.Utilities
{
    public static class ListManager
    {
        public static int GetNextNumber(IEnumerable<int> numbers)
        {
            if (numbers != null)
            {
                var list = numbers.ToList();
                if (list.Any())
                {
                    // Gaps in 1..max win: {1, 2, 4} gives Range(1,4) minus the list = {3}, so 3;
                    // {1, 2, 3} has no gap and gives 4. Null input, empty input or a maximum of 0
                    // give 1; a maximum below 0 makes Enumerable.Range throw.
                    var availableList = Enumerable.Range(1, list.Max()).Except(list).ToList();
                    if (availableList.Any())
                    {
                        return availableList.Min();
                    }
                    else
                    {
                        return list.Max() + 1;
                    }
                }
            }
            return 1;
        }

        public static string GetNextString(string requestedString, IEnumerable<string> stringEnumerable)
        {
            var newString = requestedString;
            var list = stringEnumerable is IList<string> ? (IList<string>)stringEnumerable : stringEnumerable.ToList();
            // The match ignores case through ToLower, so an existing "page" blocks "Page".
            bool exists = list.Select(x => x.ToLower()).Contains(requestedString.ToLower());
            int index = 0;
            while (exists)
            {
                index++;
                // Suffixes start at 1 and rise until free: "Page" with "Page" and "Page (1)" taken
                // yields "Page (2)".
                newString = String.Format("{0} ({1})", requestedString, index);
                exists = list.Select(x => x.ToLower()).Contains(newString.ToLower());
            }
            return newString;
        }

        public static string GetNewProjectName(string directory, string projectName, string driveModel, string platform)
        {
            // The platform is optional: null gives "Name (Model)" instead of "Name (Model
            // Platform)".
            var newString = platform != null ? $"{projectName} ({driveModel} {platform})" : $"{projectName} ({driveModel})";
            var fullPath = System.IO.Path.Combine(directory, newString + FileManager.FILE_EXTENSION);
            string baseNewString = newString;
            int index = 1;
            while (System.IO.File.Exists(fullPath))
            {
                // The suffix goes after the whole base, so a taken "Name (Model)" becomes "Name
                // (Model) (1)". Only the file system is checked, with FileManager.FILE_EXTENSION
                // appended.
                newString = baseNewString + String.Format(" ({0})", index);
                fullPath = System.IO.Path.Combine(directory, newString + FileManager.FILE_EXTENSION);
                index++;
            }
            return newString;
        }

        public static string GetNewProjectName(string directory, string projectName)
        {
            var newString = projectName;
            var fullPath = System.IO.Path.Combine(directory, newString + FileManager.FILE_EXTENSION);
            string baseNewString = newString;
            int index = 1;
            while (System.IO.File.Exists(fullPath))
            {
                newString = baseNewString + String.Format(" ({0})", index);
                fullPath = System.IO.Path.Combine(directory, newString + FileManager.FILE_EXTENSION);
                index++;
            }
            return newString;
        }
    }
}
