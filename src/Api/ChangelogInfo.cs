/*
 * Builds one changelog entry from a string dictionary whose Changelog value holds a JSON object of
 * named sections, and keeps each known section as text.
 */
using TorleLix.Common;
using TorleLix.Updater;
using System;
using System.Collections.Generic;
using System.Text.Json;

namespace TorleLix.Api;

public class ChangelogInfo
{
    public ChangelogInfo(Dictionary<string, string> data)
    {
        Version = data["Version"];
        // The isvisible value is parsed as an integer and cast directly to UpdateChannel, with no
        // check that it names a defined channel.
        Visible = (UpdateChannel)Convert.ToInt32(data["isvisible"]);
        // A JSON null changelog becomes an empty map, and any section that is missing leaves its
        // property null.
        var changelog = JsonSerializer.Deserialize(
            data["Changelog"],
            SFSerializerContext.Default.DictionaryStringString) ?? [];

        if (changelog.TryGetValue("Neuerungen", out var newFeatures))
            this.NewFeatures = newFeatures;
        if (changelog.TryGetValue("Änderungen", out var changes))
            this.Changes = changes;
        if (changelog.TryGetValue("Bugfixes", out var bugfixes))
            this.Bugfixes = bugfixes;
        if (changelog.TryGetValue("Entferntes", out var removed))
            this.RemovedFeatures = removed;
    }
    public string Version { get; private set; }
    public UpdateChannel Visible { get; private set; }
    public string NewFeatures { get; private set; }
    public string Changes { get; private set; }
    public string Bugfixes { get; private set; }
    public string RemovedFeatures { get; private set; }
}
