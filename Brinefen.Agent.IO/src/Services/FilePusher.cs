/*
 * Uploads a stream or a local file as multipart form data to the configured FilePusher URL and
 * returns the parsed JSON reply. Both public overloads funnel into UploadStreamAsync, and failures
 * are logged and turned into a null result instead of an exception. A null return therefore covers
 * a missing file, an I/O error and any HTTP or parsing failure alike.
 */
using System.IO;
using System.Net.Http;
using Brinefen.Agent.DataModels.Interfaces.Configuration;
using Brinefen.Agent.DataModels.Interfaces.IO;
using Flurl.Http;
using Flurl.Http.Content;
using Serilog;
using Brinefen.Agent.IO.Contracts;

namespace Brinefen.Agent.IO.Services;

public class FilePusher : IFilePusher
{
    private readonly IEndpointConfig _endpointConfig;
    private readonly IFileSystemTools _fileSystemTools;
    private readonly ILogger _logger;

    public FilePusher(ILogger logger, IEndpointConfig endpointConfig, IFileSystemTools fileSystemTools)
    {
        _logger = logger;
        _endpointConfig = endpointConfig;
        _fileSystemTools = fileSystemTools;
    }

    public async Task<IFilePusherResponse?> Upload(Stream stream, string filename, string? mediaType = null)
    {
        // The stream is not disposed here; it stays owned by the caller.
        return await UploadStreamAsync(stream, filename, mediaType)
            .ConfigureAwait(false);
    }

    public async Task<IFilePusherResponse?> Upload(string filePath)
    {
        try
        {
            if (!_fileSystemTools.IsFileExists(filePath))
            {
                _logger.Information("Can't upload file. File doesn't exist on path {path}", filePath);
                return null;
            }

            var fileName = Path.GetFileName(filePath);
            // The file stream is disposed only after the awaited upload finishes, because the
            // multipart content reads from it during the request.
            using var fileStream = _fileSystemTools.OpenFile(filePath);
            return await UploadStreamAsync(fileStream, fileName)
                .ConfigureAwait(false);
        }
        catch (Exception e)
        {
            _logger.Error(e, "Can't upload file from the path {path}", filePath);
            return null;
        }
    }

    private async Task<IFilePusherResponse?> UploadStreamAsync(Stream stream, string filename, string? mediaType = null)
    {
        try
        {
            var url = _endpointConfig.FilePusherUrl.Replace("{apiKey}", "YOUR_API_KEY");
            
            // The file goes into a form field named fileUpload; a null mediaType is passed to
            // AddFile as is.
            return await url.PostMultipartAsync(m => m
                .AddFile("fileUpload", stream, filename, mediaType))
                .ReceiveJson<FilePusherResponse>()
                .ConfigureAwait(false);
        }
        catch (Exception e)
        {
            _logger.Error(e, "Can't upload file to {url}", _endpointConfig.FilePusherUrl);
            return null;
        }
    }
}
