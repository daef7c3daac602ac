using System;
using System.IO;
using System.Linq;
using Nordetra.Models;

namespace Nordetra.Helpers
{
    public static class FileOperationHelper
    {
        /// <summary>The name without the characters a file name may not hold.</summary>
        public static string GetCleanFileName(string fileName)
        {
            return App.GetCleanFileName(fileName);
        }

        /// <summary>Deletes the folder and all it holds; a missing folder is no error.</summary>
        public static void DeleteDirectory(string directory)
        {
            if (!Directory.Exists(directory))
                return;
            foreach (var file in Directory.GetFiles(directory, "*", SearchOption.AllDirectories))
            {
                File.SetAttributes(file, FileAttributes.Normal);
            }
            Directory.Delete(directory, true);
        }

        /// <summary>Moves the folder into a new numbered folder under LostAndFound.</summary>
        public static void MoveDirectoryToLostAndFound(string directory)
        {
            var target = RegistryHelper.CreateSubFolder(RegistryHelper.GetSettingValue(SettingNamesEnum.LostAndFound));
            Directory.Delete(target);
            Directory.Move(directory, target);
        }

        /// <summary>Moves the file into a new numbered folder under LostAndFound.</summary>
        public static void MoveFileToLostAndFound(string fileName)
        {
            var target = RegistryHelper.CreateSubFolder(RegistryHelper.GetSettingValue(SettingNamesEnum.LostAndFound));
            File.Move(fileName, Path.Combine(target, Path.GetFileName(fileName)));
        }
    }
}
