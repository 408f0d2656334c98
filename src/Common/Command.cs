using System.Globalization;
using System.Reflection;

namespace TorleLix.Common;

/// <summary>
/// Base of the game commands. The request name is the name the record passes, else its type name;
/// a trailing "Command" is cut off either way. The arguments are the ones the record passes, else
/// its own values (its Deconstruct order, else its declared properties) joined by "/": enums as
/// numbers, bools as 1/0, a player by PlayerID, a guild by Id, a pet by Index, an item by its type,
/// records such as BagPosition by their own values, null as "". KindCode and KindCode(kind) mark a
/// record whose request is derived so; the kind is its first value.
/// </summary>
public abstract record Command : ICommand
{
    private readonly string? name;
    private readonly string? args;

    protected Command() { }

    protected Command(string name, string args) => (this.name, this.args) = (name, args);

    protected Command(string name, params object[] args) : this(name, Join(args)) { }

    protected Command(Func<Enum?> kindCode) { }

    protected Command(Enum kind) { }

    protected static Enum? KindCode() => null;

    protected static Enum KindCode(Enum kind) => kind;

    public string CommandName()
    {
        var n = name ?? GetType().Name;
        return n.EndsWith("Command") ? n[..^"Command".Length] : n;
    }

    public string CommandArgs() => args ?? Join(Values(this));

    public string CommandString() => CommandName() + ":" + CommandArgs();

    private static string Join(IEnumerable<object?> values) => string.Join("/", values.Select(Arg));

    private static string Arg(object? v) => v switch
    {
        null => "",
        string s => s,
        bool b => b ? "1" : "0",
        Enum e => Convert.ToInt64(e).ToString(CultureInfo.InvariantCulture),
        IFormattable f => f.ToString(null, CultureInfo.InvariantCulture),
        Player p => Arg(p.PlayerID),
        Guild g => Arg(g.Id),
        Pet p => Arg(p.Index),
        Item i => Arg(i.Position),
        System.Collections.IEnumerable list => Join(list.Cast<object?>()),
        _ => Join(Values(v)),
    };

    private static object?[] Values(object o)
    {
        var type = o.GetType();
        if (type.GetMethod("Deconstruct") is { } d)
        {
            var values = new object?[d.GetParameters().Length];
            d.Invoke(o, values);
            return values;
        }
        return type.GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)
            .Select(p => p.GetValue(o)).ToArray();
    }
}
