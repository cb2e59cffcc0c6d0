/*
 * Declares an asynchronous call that yields the Linux hostname as a string.
 */
namespace Agent.Common.Services;

public interface IHostnameService
{
    Task<string> GetLinuxHostnameAsync();
}
