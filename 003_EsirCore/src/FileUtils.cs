/*
 * Static helpers for the file processor: checking whether a request file can be opened
 * exclusively, validating its name, and moving it to the output folder or to an Invalid subfolder,
 * optionally writing an error response beside it.
 */
using System.Text.RegularExpressions;

namespace Esir.Core;

public static class FileUtils
{
    /// <summary>
    /// Only IOException counts as locked; other errors, such as UnauthorizedAccessException,
    /// propagate to the caller.
    /// </summary>
    public static bool IsFileLocked(FileInfo file)
    {
        try
        {
            using (FileStream stream = file.Open(FileMode.Open, FileAccess.Read, FileShare.None))
            {
                stream.Close();
            }
        }
        catch (IOException)
        {
            //the file is unavailable because it is:
            //still being written to
            //or being processed by another thread
            //or does not exist (has already been processed)
            return true;
        }

        //file is not locked
        return false;
    }

    public static bool FileNameValid(string fileForProcessing, out string errorMsg)
    {
        bool isValid = true;

        errorMsg = "";

        // Path.GetFileName drops the folder part, then the whole name must be one or more
        // non-whitespace characters plus .req in any case: a.REQ passes, while my file.req and
        // .req alone fail.
        if (!Regex.IsMatch(Path.GetFileName(fileForProcessing), @"^[\S]+\.req$", RegexOptions.IgnoreCase))
        {
            isValid = false;
            errorMsg = "Invalid file name format!";
        }

        return isValid;
    }
    
    /// <summary>
    /// Throws DirectoryNotFoundException when settings or OutputFolder is missing. The source path
    /// is rebuilt from InputFolder and the file name, so the file must sit in the input folder; a
    /// same-named file in output is overwritten.
    /// </summary>
    public static void MoveToOutput(string fileToMove, EsirSettings settings, string errorResponseFileContent = "", bool keepInput = false)
    {
        if (settings == null || string.IsNullOrWhiteSpace(settings.OutputFolder))
        {
            throw new DirectoryNotFoundException("Output folder not set!");
        }

        string inputFolder = settings.InputFolder;
        string outputFolder = settings.OutputFolder;

        Directory.CreateDirectory(outputFolder);

        string fileNameWithoutExtension = Path.GetFileNameWithoutExtension(fileToMove);
        string sourceFileExtension = Path.GetExtension(fileToMove);

        //move source (req) file
        if (!keepInput)
        {
            File.Move(Path.Combine(inputFolder, fileNameWithoutExtension + sourceFileExtension), Path.Combine(outputFolder, fileNameWithoutExtension + sourceFileExtension), true);
        }

        //move response (rsp) file
        if (!string.IsNullOrWhiteSpace(errorResponseFileContent))
        {
            // Written only for non-blank content, as the request name with .rsp, replacing any
            // earlier response of that name.
            string responseFile = fileNameWithoutExtension + ".rsp";
            File.WriteAllText(Path.Combine(outputFolder, responseFile), errorResponseFileContent);
        }
    }

    public static void MoveToInvalid(string fileToMove, EsirSettings settings)
    {
        if (settings == null || string.IsNullOrWhiteSpace(settings.OutputFolder))
        {
            throw new DirectoryNotFoundException("Output folder not set!");
        }

        string inputFolder = settings.InputFolder;
        // Invalid files go under OutputFolder/Invalid, which is created on demand, and overwrite a
        // same-named file there.
        string invalidFolder = Path.Combine(settings.OutputFolder, "Invalid");

        Directory.CreateDirectory(invalidFolder);

        string fileNameWithoutExtension = Path.GetFileNameWithoutExtension(fileToMove);
        string sourceFileExtension = Path.GetExtension(fileToMove);

        File.Move(Path.Combine(inputFolder, fileNameWithoutExtension + sourceFileExtension), Path.Combine(invalidFolder, fileNameWithoutExtension + sourceFileExtension), true);
    }
}
