/*
 * JSON wrapper whose "characters" array is read into the Characters list.
 */
using System.Text.Json.Serialization;

namespace TorleLix.SSO;

public sealed class SfAccountLinkedCharacterData
{
    [JsonPropertyName("characters")]
    public List<SfAccountLinkedCharacter> Characters { get; set; }
}
