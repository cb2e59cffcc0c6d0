/*
 * Downloads one URL into a local folder and returns the saved file's full path. DownloadAsync
 * creates the folder if needed, sends a Flurl GET, takes the file name from the caller, else the
 * Content-Disposition header, else the URL's last path segment, and streams the body into a file
 * created through IFileSystemTools. Every failure is logged and rethrown.
 */
using System.Net.Http;
using Brinefen.Agent.DataModels.Interfaces.IO;
using Flurl.Http;
using Serilog;

namespace Brinefen.Agent.IO.Services;

/// <summary>
/// Downloads files from URLs to local folder.
/// </summary>
public class FileDownloader : IFileDownloader
{
    private readonly ILogger _logger;
    private readonly IFileSystemTools _fileSystemTools;

    public FileDownloader(ILogger logger, IFileSystemTools fileSystemTools)
    {
        _logger = logger;
        _fileSystemTools = fileSystemTools;
    }

    public async Task<string> DownloadAsync(string fileUrl, string folderPath, string? fileName = null)
    {
        try
        {
            _logger.Information("Starting download from {url} to folder {folderPath}", fileUrl, folderPath);
            
            if (!_fileSystemTools.IsDirectoryExists(folderPath))
            {
                _fileSystemTools.CreateDirectoryIfNotExist(folderPath);
                _logger.Information("Created directory {path}", folderPath);
            }

            // By default Flurl throws FlurlHttpException for a non-success status, so an error
            // response never reaches the file write and lands in the first catch.
            using var response = await fileUrl
                .GetAsync()
                .ConfigureAwait(false);
            
            // A non-empty caller name is used as given; only names read from the response go
            // through ToPlainFileName.
            var actualFileName = !string.IsNullOrEmpty(fileName) 
                ? fileName 
                : GetFileNameFromResponse(response);
                
            var fullPath = Path.Combine(folderPath, actualFileName);
            
            using var stream = await response.GetStreamAsync().ConfigureAwait(false);
            using var fileStream = _fileSystemTools.FileCreate(fullPath);
            await stream.CopyToAsync(fileStream).ConfigureAwait(false);
            
            _logger.Information("Successfully downloaded file to {path}", fullPath);
            return fullPath;
        }
        catch (FlurlHttpException httpEx)
        {
            // StatusCode is null when no response arrived, as on a timeout or a connection
            // failure.
            _logger.Error(httpEx, 
                "HTTP error while downloading file from {url}. Status: {status}", 
                fileUrl, 
                httpEx.StatusCode);
            throw;
        }
        catch (Exception e)
        {
            _logger.Error(e, 
                "Failed to download file from {url} to folder {folderPath}", 
                fileUrl, 
                folderPath);
            throw;
        }
    }

    private static string GetFileNameFromResponse(IFlurlResponse response)
    {
        var contentDisposition = response.ResponseMessage.Content.Headers.ContentDisposition;
        
        if (contentDisposition != null)
        {
            // The decoded filename* value is preferred over plain filename when both are present.
            var fileName = contentDisposition.FileNameStar ?? contentDisposition.FileName;
            if (!string.IsNullOrEmpty(fileName))
            {
                var headerName = ToPlainFileName(fileName.Trim('"'));
                if (!string.IsNullOrEmpty(headerName))
                {
                    return headerName;
                }
            }
        }
        
        var uri = response.ResponseMessage.RequestMessage?.RequestUri;
        if (uri != null)
        {
            // Example: for /files/report%20v2.pdf the last segment report%20v2.pdf unescapes to
            // report v2.pdf; a bare host URL has only the segment /, which trims to empty and is
            // skipped.
            var lastSegment = uri.Segments.LastOrDefault()?.Trim('/');
            if (!string.IsNullOrEmpty(lastSegment))
            {
                return ToPlainFileName(Uri.UnescapeDataString(lastSegment));
            }
        }
        
        return string.Empty;
    }

    private static string ToPlainFileName(string name)
    {
        // Backslashes become forward slashes so Path.GetFileName strips Windows-style folders on
        // any platform: ..\tmp\a.txt gives a.txt, and a result of . or .. is rejected as empty.
        var plainName = Path.GetFileName(name.Replace('\\', '/'));
        return plainName is "." or ".." ? string.Empty : plainName;
    }
}
