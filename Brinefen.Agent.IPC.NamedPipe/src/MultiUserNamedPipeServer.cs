/*
 * Serves one named pipe per user so several users' clients can connect at once. Initialize opens a
 * NamedPipeServer for each user, named from the base name plus the user id, and forwards each
 * pipe's Connected and MessageReceived events as its own. When a pipe reports a disconnect, it is
 * disposed, removed from the map and replaced by a fresh server for the same user, so that user
 * can connect again. Sends go to every currently connected pipe, one after another.
 */
using Serilog;
using Brinefen.Agent.DataModels.Contracts.Application;
using Brinefen.Agent.DataModels.Contracts.EventArgs;
using Brinefen.Agent.DataModels.Interfaces.Ipc;
using Brinefen.Agent.Extensions.System;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Brinefen.Agent.IPC.NamedPipe;

public class MultiUserNamedPipeServer<TMessageType> : IConnection<TMessageType> where TMessageType : Enum
{
    private readonly ILogger _logger;

    /// <summary>
    /// Creates a NamedPipeServer from a pipe name; OpenConnection calls it each time a user's pipe
    /// is created or replaced.
    /// </summary>
    private readonly NamedPipeServer<TMessageType>.Factory _namedPipeServerFactory;

    private readonly string _name;

    /// <summary>
    /// Concurrent, since disconnect callbacks mutate it while the send methods enumerate it.
    /// </summary>
    private readonly ConcurrentDictionary<int, NamedPipeServer<TMessageType>> _namedPipes = new ConcurrentDictionary<int, NamedPipeServer<TMessageType>>();

    /// <summary>
    /// Set by Initialize; OnDisconnected looks users up here by id to report and reopen them.
    /// </summary>
    private UserInfo[] _usersList;

    public event EventHandler Connected;
    public event EventHandler Disconnected;
    public event EventHandler<UserEventArgs> UserDisconnected;
    public event EventHandler<IMessageBase<TMessageType>> MessageReceived;

    public MultiUserNamedPipeServer(string name, ILogger logger, NamedPipeServer<TMessageType>.Factory namedPipeServerFactory)
    {
        _name = name;
        _logger = logger;
        _namedPipeServerFactory = namedPipeServerFactory;
    }

    public async Task SendMessage(TMessageType type, object payload, Guid? answerTo = null)
    {
        // Pipes are sent to sequentially, each awaited before the next; a pipe that is not
        // connected is skipped.
        foreach (NamedPipeServer<TMessageType> pipe in _namedPipes.Values.Where(p => p.IsConnected))
        {
            await pipe.SendMessageSafe(type, payload, answerTo);
        }
    }

    public async Task SendMessage(IMessageBase<TMessageType> message)
    {
        foreach (NamedPipeServer<TMessageType> pipe in _namedPipes.Values.Where(p => p.IsConnected))
        {
            await ActionExtensions.SafeInvokeAsync(async delegate
            {
                await pipe.SendMessage(message);
            });
        }
    }

    public async Task SendMessageSafe(TMessageType type, object payload, Guid? answerTo = null)
    {
        foreach (NamedPipeServer<TMessageType> pipe in _namedPipes.Values.Where(p => p.IsConnected))
        {
            await ActionExtensions.SafeInvokeAsync(async delegate
            {
                await pipe.SendMessage(type, payload, answerTo);
            });
        }
    }

    /// <summary>
    /// Sends the request on every connected pipe and returns the reply of whichever wait finishes
    /// first. Task.WhenAny also returns a faulted or timed-out task, and then .Result throws an
    /// AggregateException; with no connected pipe the list is empty and Task.WhenAny throws an
    /// ArgumentException. The other waits keep running until they get a reply or time out.
    /// </summary>
    public async Task<IMessageBase<TMessageType>> SendMessageAndWaitResponse(TMessageType type, object payload, Guid? answerTo = null, TimeSpan? awaitTimeout = null)
    {
        return (await Task.WhenAny(_namedPipes.Values.Where(p => p.IsConnected).Select(delegate(NamedPipeServer<TMessageType> pipe)
        {
            return pipe.SendMessageAndWaitResponse(type, payload, answerTo, awaitTimeout);
        }).ToList())).Result;
    }

    /// <summary>
    /// Same as the method above, then deserializes the winning reply into T.
    /// </summary>
    public async Task<T> SendMessageAndWaitResponse<T>(TMessageType type, object payload, Guid? answerTo = null, TimeSpan? awaitTimeout = null)
    {
        return (await Task.WhenAny(_namedPipes.Values.Where(p => p.IsConnected).Select(delegate(NamedPipeServer<TMessageType> pipe)
        {
            return pipe.SendMessageAndWaitResponse(type, payload, answerTo, awaitTimeout);
        }).ToList())).Result.To<T>();
    }

    /// <summary>
    /// Each user gets a pipe here; OpenConnection logs and swallows a failure for one user, so the
    /// others are still opened.
    /// </summary>
    public Task Initialize(UserInfo[] userList)
    {
        _usersList = userList;
        foreach (UserInfo user in _usersList)
        {
            OpenConnection(user);
        }
        return Task.CompletedTask;
    }

    private void OnDisconnected(object s, EventArgs e)
    {
        // Stays 0 if the sender is not a NamedPipeServer; the dictionary lookup also yields 0 when
        // no entry holds this pipe, since FirstOrDefault returns a default pair.
        int userIdToRemove = 0;
        ActionExtensions.SafeInvoke(delegate
        {
            NamedPipeServer<TMessageType> namedPipeServer = s as NamedPipeServer<TMessageType>;
            if (namedPipeServer != null)
            {
                namedPipeServer.Dispose();
                userIdToRemove = _namedPipes.FirstOrDefault((KeyValuePair<int, NamedPipeServer<TMessageType>> pair) => pair.Value == namedPipeServer).Key;
                _namedPipes.TryRemove(userIdToRemove, out _);
            }
        });
        UserInfo userInfo = _usersList.FirstOrDefault((UserInfo u) => u.Id == userIdToRemove);
        // When no user matches, the pipe is not reopened.
        if (userInfo == null)
        {
            _logger.Warning("User with id {userId} not found in list of connected users", userIdToRemove);
            return;
        }
        _logger.Debug("User {userName} with id {userId} disconnected", userInfo.UserName, userInfo.Id);
        this.UserDisconnected?.Invoke(s, new UserEventArgs
        {
            UserId = userInfo.Id,
            UserName = userInfo.UserName
        });
        // All is true on an empty map, so Disconnected is also raised when the removed pipe was
        // the last one.
        if (_namedPipes.All((KeyValuePair<int, NamedPipeServer<TMessageType>> p) => !p.Value.IsConnected))
        {
            this.Disconnected?.Invoke(this, EventArgs.Empty);
        }
        // Opens a fresh server pipe for this user so their client can connect again.
        OpenConnection(userInfo);
    }

    private void OpenConnection(UserInfo user)
    {
        int userId = user.Id;
        // For example, base name "ui" and user 5 give "ui.5", which NamedPipeBase then formats
        // with the configured name format.
        string pipeName = $"{_name}.{userId}";
        _namedPipes.TryGetValue(userId, out var existingPipe);
        // A still connected pipe is kept; a disconnected one is replaced below.
        if (existingPipe?.IsConnected == true)
        {
            return;
        }
        try
        {
            NamedPipeServer<TMessageType> pipe = _namedPipeServerFactory(pipeName);
            // Handlers are attached before Initialize starts waiting for a client, so an early
            // Connected event is not missed.
            pipe.Connected += delegate(object s, EventArgs e)
            {
                this.Connected?.Invoke(s, e);
            };
            pipe.Disconnected += OnDisconnected;
            pipe.MessageReceived += delegate(object s, IMessageBase<TMessageType> e)
            {
                this.MessageReceived?.Invoke(s, e);
            };
            existingPipe?.Dispose();
            pipe.Initialize();
            _namedPipes[userId] = pipe;
            _logger.Information("Named pipe {pipeName} for user {user} created", pipeName, userId);
        }
        catch (Exception ex)
        {
            _logger.Information(ex, "Failed to create ui multi user named pipe {name}", _name);
        }
    }
}
