/*
 * Base for a group of settings stored in one block of the shared INI file. The constructor
 * registers every property that carries a SettingAttribute under its key, and each such property
 * must also carry a validation attribute. Reads convert legacy millisecond numbers for time-span
 * settings into TimeSpan text and write that back. When a stored value fails validation, the
 * validator's default is returned in its place. Writes are validated first, then stored, and only
 * then raise OnChanged with the old and new values. Anonymize copies the block without the keys
 * that are marked sensitive.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace TorleLix.Common;

public abstract class SettingBase
{
    public event EventHandler<SettingsChangedEventArgs>? OnChanged;


    /// <summary>
    /// Keyed by the setting key, not the property name.
    /// </summary>
    private readonly Dictionary<string, SettingData> _settingProperties = new Dictionary<string, SettingData>();
    /// <summary>
    /// When true, unknown keys throw in GetValue and changeValue; otherwise they pass through to
    /// the file raw.
    /// </summary>
    private readonly bool _strictChecks;
    protected string _blockname;
    /// <summary>
    /// Maps a property name to its key, e.g. nameof(UseLowerCaseServerList) to "USELOWERCASE", so
    /// subclass accessors can find their key.
    /// </summary>
    protected Dictionary<string, string> _propertyKeyMap = new Dictionary<string, string>();

    protected SettingBase(string blockname, bool strictChecks, PropertyInfo[] properties)
    {
        _blockname = blockname;
        _strictChecks = strictChecks;

        foreach (var property in properties)
        {
            var metaAttribute = property.GetCustomAttribute<SettingAttribute>();
            var validationAttribute = property.GetCustomAttribute<BaseValidationAttribute>();
            var sensitiveUserData = property.GetCustomAttribute<SensitiveUserDataAttribute>() != null;
            if (metaAttribute != null)
            {
                if (validationAttribute == null)
                {
                    throw new InvalidOperationException($"{metaAttribute.Key} on {property.Name} is invalid as there is no validation attribute");
                }
                // Dictionary.Add throws if two properties declare the same key.
                _settingProperties.Add(string.Intern(metaAttribute.Key), new() { key = string.Intern(metaAttribute.Key), meta = metaAttribute, validation = validationAttribute, sensitiveUserData = sensitiveUserData });
                _propertyKeyMap.Add(string.Intern(property.Name), string.Intern(metaAttribute.Key));
            }
        }
    }

    public abstract string this[string key] { get; set; }

    public string Block => _blockname;


    public List<string> getKeys()
    {
        return _settingProperties.Keys.ToList();
    }

    public BaseValidationAttribute? getValidator(string key)
    {
        if (_settingProperties.ContainsKey(key))
        {
            return _settingProperties[key].validation;
        }
        return null;
    }

    /// <summary>
    /// Unknown keys report false.
    /// </summary>
    public bool AllowRemoteAccess(string key)
    {
        return _settingProperties.ContainsKey(key) && _settingProperties[key].meta.AllowRemoteModifications;
    }
    public bool IsAdvancedSetting(string key)
    {
        return _settingProperties.ContainsKey(key) && _settingProperties[key].meta.IsAdvancedSetting;
    }

    public string GetDescription(string key)
    {
        if (_settingProperties.ContainsKey(key))
        {
            var descriptionKey = _settingProperties[key].meta.DescriptionKey;
            // A description key that is missing from the resources yields an empty string.
            return Properties.Resources.ResourceManager.GetString(descriptionKey) ?? "";
        }
        else
        {
            return "";
        }
    }

    protected bool HasSetting(string block, string key)
    {
        return IniFile.Instance.HasKey(block, key);
    }

    protected bool IsSettingValid(string block, string key)
    {
        // A setting absent from the file counts as valid, since reads then fall back to the
        // default.
        if (!HasSetting(block, key)) return true;

        string value = IniFile.Instance.GetKeyValue(block, key);
        if (!_settingProperties.ContainsKey(key))
        {
            // Unlike GetValue, this throws for unknown keys even without strict checks.
            throw new InvalidOperationException($"{key} is not defined as an attribute on a property");
        }

        // MIGRATION

        if (_settingProperties[key].validation is TimeSpanValidationAttribute timeAttribute)
        {
            // For example, a stored "90000" becomes "00:01:30" and is written back, so each value
            // is migrated only once.
            if (long.TryParse(value, out long milliseconds))
            {
                value = TimeSpan.FromMilliseconds(milliseconds).ToString();
                IniFile.Instance.SetKeyValue(block, key, value);
            }
        }

        // MIGRATION

        return _settingProperties[key].validation.Validate(value);
    }

    protected string GetValue(string block, string key)
    {
        string returnValue = IniFile.Instance.GetKeyValue(block, key);
        if (!_settingProperties.TryGetValue(key, out var property))
        {
            if (_strictChecks)
            {
                throw new InvalidOperationException($"{key} is not defined as an attribute on a property");
            }
            else
            {
                return returnValue;
            }
        }

        // MIGRATION

        if (property.validation is TimeSpanValidationAttribute timeAttribute)
        {
            if (long.TryParse(returnValue, out long milliseconds))
            {
                returnValue = TimeSpan.FromMilliseconds(milliseconds).ToString();
                IniFile.Instance.SetKeyValue(block, key, returnValue);
            }
        }

        // MIGRATION

        if (property.validation is NoValidationAttribute && returnValue == "" || !property.validation.Validate(returnValue))
        {
            // && binds tighter than ||, so the default replaces an empty value that has no
            // validation and also any value that fails validation.
            returnValue = property.validation.DefaultValue;
        }
        return returnValue;
    }

    protected void changeValue(string block, string key, string newValue)
    {
        if (!_settingProperties.ContainsKey(key))
        {
            if (_strictChecks)
            {
                throw new InvalidOperationException();
            }
        }
        else
        {
            // A rejected value throws before the write, so the file keeps its old value and no
            // event fires.
            if (!_settingProperties[key].validation.Validate(newValue))
            {
                throw new ArgumentException($"Value {newValue} does not match rules from {_settingProperties[key].validation.GetType()}: [${block}]{key}", nameof(newValue));
            }
        }
        // Read before the write so that the event can carry the previous value.
        string oldValue = IniFile.Instance.GetKeyValue(block, key);
        IniFile.Instance.SetKeyValue(block, key, newValue);
        // In non-strict mode, unknown keys also reach this point, so they are stored and announced
        // without validation.
        BaseProgram.InvokeEvent(OnChanged, this, new SettingsChangedEventArgs(block, key, newValue, oldValue));
    }



    public bool IsDefaultValue(string key)
    {
        // Goes through the subclass indexer, so an invalid stored value already reads as the
        // default. An unregistered key compares against null and gives false.
        var current = this[key];
        string? defaultVal = null;
        if (_settingProperties.ContainsKey(key))
        {
            defaultVal = _settingProperties[key].validation.DefaultValue;
        }
        return current.Equals(defaultVal);
    }

    public IniFile.IniSection Anonymize()
    {
        IniFile.IniSection iniSection = IniFile.Instance.GetSection(_blockname).clone();
        // Every block except COMMON gets a random GUID name in the copy.
        if (_blockname != "COMMON")
        {
            iniSection.SetName(Guid.NewGuid().ToString());
        }
        // Only registered keys flagged with SensitiveUserDataAttribute are removed, and
        // unregistered keys in the block stay.
        foreach (var setting in _settingProperties)
        {
            if (setting.Value.sensitiveUserData)
            {
                iniSection.RemoveKey(setting.Key);
            }
        }
        return iniSection;
    }

    private struct SettingData
    {
        public string key;
        public bool sensitiveUserData;
        public BaseValidationAttribute validation;
        public SettingAttribute meta;
    }
}
