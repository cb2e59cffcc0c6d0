/*
 * Describes a remote application entry with a title, a target string, a type, a contact form
 * policy and a run-as value. TryGuessType may overwrite Type based on the shape of Application.
 */
using Brinefen.Agent.DataModels.Interfaces.Configuration.DeviceOptions;
using System;
using System.Runtime.Serialization;

namespace Brinefen.Agent.Configuration.Models;

[DataContract]
public class RemoteApplication : IRemoteApplication
{
    [DataMember(Name = "title")]
    public string Title { get; set; } = string.Empty;

    [DataMember(Name = "application")]
    public string Application { get; set; } = string.Empty;

    [DataMember(Name = "type")]
    public string Type { get; set; } = string.Empty;

    [DataMember(Name = "contact_form_policy")]
    public ContactFormPolicy RequestFormPolicy { get; set; }

    IContactFormPolicy IRemoteApplication.RequestFormPolicy
    {
        get => RequestFormPolicy;
        set => RequestFormPolicy = (ContactFormPolicy)value;
    }

    [DataMember(Name = "run_as")]
    public string RunAs { get; set; }

    public void TryGuessType()
    {
        if (string.IsNullOrEmpty(Application))
            return;

        var protocolIndex = Application.IndexOf("://", StringComparison.Ordinal);

        string appNoProtocol = protocolIndex != -1 ? Application.Substring(protocolIndex + 3) : Application;

        if (appNoProtocol.EndsWith(@"\") || appNoProtocol.EndsWith("/") ||
            (!appNoProtocol.Contains(@"\") && !appNoProtocol.Contains("/")))
        {
            // Application could be a url using the "browser" type
            Type = "browser";
        }
    }
}
