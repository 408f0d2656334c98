/*
 * Turns one HTTP request into a reflective call on an object tree rooted at a new RemoteBot,
 * through a fixed chain. Build copies the request into the per-thread RequestInformation, and
 * CheckAuthentication sets the caller's accounts and admin flag. FindTargetObject then walks the
 * URL segments to a target and picks the method, CheckAuthorization checks the verb and method
 * attributes, Execute invokes the method and GetResult serializes the outcome. The _authenticated
 * and _authorized flags make later steps throw UnauthorizedAccessException when earlier ones were
 * skipped, and CheckAuthorization reads _targetOwner, so it needs FindTargetObject first.
 */
#region

using System.Collections;
using System.IO;
using System.Net;
using System.Reflection;
using System.ServiceModel;
using System.Text;
using TorleLix.Common;
using TorleLix.Remote.Data;

#endregion

namespace TorleLix.Remote;

public class RemoteExecutor
{
    /// <summary>
    /// One validator instance shared by every request and thread.
    /// </summary>
    private static readonly MyCustomUserNameValidator _validator = new MyCustomUserNameValidator();
    private readonly HttpListenerContext _ctx;
    // An owner without a RemoteAccessAttribute allows every verb.
    private HttpMethod _allowedMethods = HttpMethod.GET | HttpMethod.POST | HttpMethod.PUT | HttpMethod.DELETE | HttpMethod.OPTIONS;
    private bool _authenticated;
    private bool _authorized;
    /// <summary>
    /// Holds the last property name taken on a RemoteBaseClass during the walk, and the field below
    /// holds the last key or position taken in a collection; both are handed to the Http* handlers
    /// so an owner knows which member the request concerns.
    /// </summary>
    private string _propertyIndex;
    private string _propertyName;
    /// <summary>
    /// Holds the string an Http* handler returns; _result holds any other return value and, when
    /// set, takes precedence in GetResult.
    /// </summary>
    private string _resultString = "";
    private object _result;
    private object _target;
    private MethodInfo _targetMethod;
    /// <summary>
    /// Object whose RemoteAccessAttribute decides the allowed verbs: the target itself, or the last
    /// RemoteBaseClass passed when the target is a plain value or the request is a DELETE.
    /// </summary>
    private RemoteBaseClass _targetOwner;

    private RemoteExecutor(HttpListenerContext ctx)
    {
        _ctx = ctx;
        // Later steps and the called objects read this thread-static RequestInformation, and it
        // stays per request only because each request runs on its own thread.
        RequestInformation.RawUrl = _ctx.Request.Url.ToString();
        // Header names are case-insensitive in HTTP.
        RequestInformation.Headers = _ctx.Request.Headers.AllKeys.ToDictionary(k => k, k => _ctx.Request.Headers[k], StringComparer.OrdinalIgnoreCase);
        // Url keeps only the path before '?', so "/accounts/B?x=1" gives Url "/accounts/B" and
        // Parameter {x: "1"}; query entries with a null key are skipped and a null value becomes
        // "".
        if (_ctx.Request.RawUrl.Contains("?"))
        {
            RequestInformation.Url = _ctx.Request.RawUrl.Split('?')[0];
            var parameter = new Dictionary<string, string>();
            foreach (string key in _ctx.Request.QueryString)
                if (key != null)
                    parameter.Add(key, _ctx.Request.QueryString[key] ?? "");
            RequestInformation.Parameter = parameter;
        }
        else
        {
            RequestInformation.Url = _ctx.Request.RawUrl;
            RequestInformation.Parameter = new Dictionary<string, string>();
        }

        var strContent = "";
        // The body is read once here as text, so later steps use RequestInformation.Request rather
        // than the stream.
        using (var inputStreamReader = new StreamReader(ctx.Request.InputStream, Encoding.Default))
        {
            strContent = inputStreamReader.ReadToEnd();
        }

        RequestInformation.Request = strContent;
        // Enum.Parse is case-sensitive here, so the verb must match a HttpMethod member name
        // exactly; any other verb throws ArgumentException, which ProcessRequest answers with 500.
        RequestInformation.Method = (HttpMethod)Enum.Parse(typeof(HttpMethod), ctx.Request.HttpMethod);
    }

    public static RemoteExecutor Build(HttpListenerContext ctx)
    {
        return new RemoteExecutor(ctx);
    }

    /// <summary>
    /// Upper-cases only the first character, so "start" becomes "Start" and "someName" becomes
    /// "SomeName"; null or empty input comes back unchanged, which lets URLs use lower-case names
    /// for public members.
    /// </summary>
    private static string ToUpperCamelCase(string input)
    {
        if (string.IsNullOrEmpty(input)) return input;
        if (input.Length == 1) return input.ToUpper();
        return input.Substring(0, 1).ToUpper() + input.Substring(1);
    }

    /// <summary>
    /// Moves target one URL segment further and updates the ref state. On a RemoteBaseClass the
    /// segment names a public property, which is followed only if it carries DataMemberAttribute,
    /// and with RequiresAdminAttribute only on an admin login. On any other IEnumerable except a
    /// string, the segment is a dictionary key or a zero-based position. Every case that does not
    /// resolve ends with target null, which FindTargetObject reports as a missing path.
    /// </summary>
    private void GetProperty(string name, ref RemoteBaseClass lastRemoteObject, ref object target,
        ref string propertyName, ref string propertyIndex)
    {
        // Percent-escapes are decoded first, so a key containing a space can be written as
        // "a%20b".
        name = Uri.UnescapeDataString(name);
        if (target is RemoteBaseClass)
        {
            lastRemoteObject = (RemoteBaseClass)target;
            propertyName = ToUpperCamelCase(name);
            // Stepping onto a property starts a new member, so an earlier collection index no
            // longer applies.
            propertyIndex = null;
            var tp = target.GetType().GetProperty(propertyName);
            if (tp != null)
            {
                var hasDataMemberAttribute = false;
                var hasAdminRightsAttribute = false;
                foreach (var attr in tp.GetCustomAttributes(true))
                {
                    if (attr is DataMemberAttribute) hasDataMemberAttribute = true;
                    if (attr is RequiresAdminAttribute) hasAdminRightsAttribute = true;
                }

                if (hasDataMemberAttribute)
                {
                    if (!hasAdminRightsAttribute || RequestInformation.AdminLogin)
                    {
                        target = tp.GetValue(target, null);
                        return;
                    }

                    // A protected property throws instead of being treated as unknown, so the
                    // caller gets 401 rather than a missing path.
                    throw new UnauthorizedAccessException(
                        "Tried to access administrative function with non-administrator access.");
                }
            }
        }
        else if (target is IEnumerable && !(target is string))
        {
            propertyIndex = name;
            var l = (IEnumerable)target;
            PropertyInfo keyProp = null, valueProp = null;
            var isDict = false;
            // Whether the collection holds key/value pairs is judged from its first non-null
            // element; an empty or all-null collection is treated as a list.
            var first = l.Cast<object>().Where(o => o != null).FirstOrDefault();
            if (first != null)
            {
                var type = first.GetType();
                if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(KeyValuePair<,>))
                {
                    isDict = true;
                    keyProp = type.GetProperty("Key");
                    valueProp = type.GetProperty("Value");
                }
            }

            if (isDict)
            {
                foreach (var o in l)
                {
                    if (o == null) continue;
                    // Keys are compared by their ToString text, so an int key 5 matches segment
                    // "5"; the first match wins and a missing key leaves target null.
                    if (name == keyProp.GetValue(o, null)?.ToString())
                    {
                        target = valueProp.GetValue(o, null);
                        return;
                    }
                }
            }
            else
            {
                // Non-numeric text makes int.Parse throw FormatException (500 in ProcessRequest);
                // a negative index or one past the end never matches and yields null, while "2" on
                // [a, b, c] returns c.
                int index = int.Parse(name);
                var counter = 0;
                foreach (var o in l)
                {
                    if (counter == index)
                    {
                        target = o;
                        return;
                    }

                    counter++;
                }
            }
        }

        target = null;
    }

    /// <summary>
    /// Walks the URL from a fresh RemoteBot. A last segment "name!method" splits into path and
    /// method: "/accounts/B!start" resolves the account with block B and then calls Start.
    /// </summary>
    public RemoteExecutor FindTargetObject()
    {
        if (!_authenticated) throw new UnauthorizedAccessException();
        var root = new RemoteBot();
        RemoteBaseClass lastRemoteObject = root;
        object target = root;
        // Empty entries are dropped, so "//accounts/" and "/accounts" both give the single segment
        // "accounts".
        var path = RequestInformation.Url.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
        var methodName = "";
        if (path.Length != 0)
        {
            if (path.Last().Contains("!"))
            {
                // Call Method
                var last = path.Last();
                // Splits at the first '!', so "a!b!c" gives segment "a" and method name "b!c".
                methodName = last.Substring(last.IndexOf('!') + 1);
                path[path.Length - 1] = last.Substring(0, last.IndexOf('!'));
                // "/!method" and "/x/!method" call the method on what is left of the path.
                if (path[^1].Length == 0) path = path[..^1];
            }

            for (var index = 0; index < path.Length; index++)
            {
                var segment = path[index];
                // Each step overwrites the property state: for "/accounts/B" with Accounts a
                // collection, the walk ends with lastRemoteObject = root, _propertyName "Accounts"
                // and _propertyIndex "B".
                GetProperty(segment, ref lastRemoteObject, ref target, ref _propertyName, ref _propertyIndex);
                if (target == null)
                    throw new PathNotFoundException("remaining path is: " +
                                                                     path.Skip(index).Join('/'));
            }
        }

        _target = target;
        // If B above is itself a RemoteBaseClass, a GET or PUT goes to B, but a DELETE goes to the
        // root together with "Accounts" and "B", so the container handles it.
        if (_target is RemoteBaseClass && RequestInformation.Method != HttpMethod.DELETE)
            _targetOwner = (RemoteBaseClass)_target;
        else
            _targetOwner = lastRemoteObject;
        if (!string.IsNullOrEmpty(methodName))
        {
            // Named procedures run only on RemoteBaseClass instances; CheckAuthorization then
            // requires OperationContractAttribute on the method found.
            if (!(target is RemoteBaseClass))
                throw new UnauthorizedAccessException("Remote access to procedures of " +
                                                      target.GetType().Name + " is not allowed");
            // Type.GetMethod matches public methods by exact name, so "!start" reaches Start; an
            // overloaded name makes it throw AmbiguousMatchException, which becomes a 500.
            _targetMethod = target.GetType().GetMethod(ToUpperCamelCase(methodName));
            if (_targetMethod == null)
                throw new UnauthorizedAccessException(target.GetType().Name + " does not have a procedure " +
                                                      ToUpperCamelCase(methodName));
        }
        else
        {
            // define HttpMethod for Target Method
            switch (RequestInformation.Method)
            {
                case HttpMethod.GET:
                    // A GET on a plain value runs no method, and Execute returns the value itself
                    // for serialization.
                    if (target is RemoteBaseClass)
                        _targetMethod = typeof(RemoteBaseClass).GetMethod("HttpGet");
                    else
                        _targetMethod = null;

                    break;
                // For OPTIONS, POST and PUT on a plain value, the call moves to the nearest
                // RemoteBaseClass container, which learns the member from _propertyName and
                // _propertyIndex; _targetOwner already points there.
                case HttpMethod.OPTIONS:
                    if (target is RemoteBaseClass)
                    {
                        _targetMethod = typeof(RemoteBaseClass).GetMethod("HttpOptions");
                    }
                    else
                    {
                        _target = lastRemoteObject;
                        _targetMethod = typeof(RemoteBaseClass).GetMethod("HttpOptions");
                    }

                    break;
                case HttpMethod.DELETE:
                    _target = lastRemoteObject;
                    _targetMethod = typeof(RemoteBaseClass).GetMethod("HttpDelete");
                    break;
                case HttpMethod.POST:
                    if (target is RemoteBaseClass)
                    {
                        _targetMethod = typeof(RemoteBaseClass).GetMethod("HttpPost");
                    }
                    else
                    {
                        _target = lastRemoteObject;
                        _targetMethod = typeof(RemoteBaseClass).GetMethod("HttpPost");
                    }

                    break;
                case HttpMethod.PUT:
                    if (target is RemoteBaseClass)
                    {
                        _targetMethod = typeof(RemoteBaseClass).GetMethod("HttpPut");
                    }
                    else
                    {
                        _target = lastRemoteObject;
                        _targetMethod = typeof(RemoteBaseClass).GetMethod("HttpPut");
                    }

                    break;
                default:
                    throw new InvalidOperationException($"HTTP Method {RequestInformation.Method} not known");
            }
        }

        return this;
    }

    /// <summary>
    /// At class level, the first RemoteAccessAttribute on _targetOwner limits the verbs, with
    /// OPTIONS always added: AllowedMethods GET|POST lets OPTIONS and GET through and refuses PUT.
    /// At method level, RequiresAdminAttribute needs an admin login, and the method, Http* handlers
    /// included, must carry OperationContractAttribute. A GET on a plain value has no method and
    /// skips that check.
    /// </summary>
    public RemoteExecutor CheckAuthorization()
    {
        if (!_authenticated) throw new UnauthorizedAccessException();
        // check class attributes
        foreach (var attr in _targetOwner.GetType().GetCustomAttributes(true))
        {
            if (attr is RemoteAccessAttribute tAttr)
            {
                // The widened set stays in _allowedMethods for the Allow header that Execute sends
                // on OPTIONS.
                _allowedMethods = tAttr.AllowedMethods | HttpMethod.OPTIONS;
                // Flag test: every bit of the request verb must be in the allowed set.
                if ((_allowedMethods & RequestInformation.Method) == RequestInformation.Method)
                    break;
                throw new UnauthorizedAccessException(
                    $"HTTP {RequestInformation.Method} is not allowed for {_targetOwner.GetType().Name}");
            }
        }

        // check method attributes
        if (_targetMethod != null)
        {
            var isOperation = false;
            var attributes = _targetMethod.GetCustomAttributes(true);
            foreach (var attr in attributes)
            {
                if (attr is RequiresAdminAttribute && !RequestInformation.AdminLogin)
                    throw new UnauthorizedAccessException(_targetOwner.GetType().Name + "." + _targetMethod.Name +
                                                          " requires admin rights");
                if (attr is OperationContractAttribute)
                    isOperation = true;
            }

            if (!isOperation)
                throw new UnauthorizedAccessException(_targetOwner.GetType().Name + "." + _targetMethod.Name +
                                                      " cannot be called remotely");
        }

        _authorized = true;
        return this;
    }

    /// <summary>
    /// Reads a Basic Authorization header: the base64 text after "Basic " is decoded as UTF-8 and
    /// split at the first colon, so "user:pa:ss" gives "user" and "pa:ss". A missing header,
    /// another scheme, bad base64 or no colon all give (null, null), which is passed on to the
    /// validator unchanged.
    /// </summary>
    private static (string username, string password) ParseBasicCredentials(HttpListenerContext ctx)
    {
        var header = ctx.Request.Headers["Authorization"];
        if (header == null || !header.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase))
            return (null, null);
        try
        {
            var decoded = Encoding.UTF8.GetString(Convert.FromBase64String(header.Substring(6).Trim()));
            var sep = decoded.IndexOf(':');
            if (sep < 0) return (null, null);
            return (decoded.Substring(0, sep), decoded.Substring(sep + 1));
        }
        catch (FormatException)
        {
            return (null, null);
        }
    }

    /// <summary>
    /// The validator gets the credentials with the client's address and port and returns the user
    /// to compare. The configured remote access user is admin and sees every account; any other
    /// user sees only the accounts whose Settings.Block is listed in its RemoteUser entry, fixed by
    /// ToArray at this moment.
    /// </summary>
    public RemoteExecutor CheckAuthentication()
    {
        var (username, password) = ParseBasicCredentials(_ctx);
        var usr = _validator.Validate(username, password,
            _ctx.Request.RemoteEndPoint.Address.ToString(),
            _ctx.Request.RemoteEndPoint.Port.ToString());
        if (usr == GlobalSettings.Settings.RemoteAccessUser)
        {
            RequestInformation.AccessibleAccounts = Bot.CurrentBot.ThreadSafeAccounts;
            RequestInformation.AdminLogin = true;
        }
        else
        {
            var remoteUser = GlobalSettings.Settings.RemoteUser.FirstOrDefault(ent => ent.User == usr);
            RequestInformation.AccessibleAccounts = Bot.CurrentBot.ThreadSafeAccounts
                .Where(a => remoteUser.Accounts.Contains(a.Settings.Block)).ToArray();
            RequestInformation.AdminLogin = false;
        }

        _authenticated = true;
        return this;
    }

    /// <summary>
    /// Http* handlers get the request body, _propertyName and _propertyIndex, and their string
    /// return is sent as is. Any other method takes at most one parameter, deserialized from the
    /// body to its type, and its return value, or true for a void method, is kept for GetResult to
    /// serialize. Reflection wraps exceptions thrown inside the call in TargetInvocationException,
    /// which is why ProcessRequest also checks InnerException.
    /// </summary>
    public RemoteExecutor Execute()
    {
        if (!_authorized) throw new UnauthorizedAccessException();
        if (_target == null) return this;
        if (_targetMethod == null)
        {
            _result = _target;
            return this;
        }

        if (RequestInformation.Method == HttpMethod.OPTIONS)
            _ctx.Response.Headers.Add(HttpResponseHeader.Allow, _allowedMethods.ToString());

        // The test is by name, so a method reached with "!" whose name starts with Http also gets
        // the three handler arguments.
        if (_targetMethod.Name.StartsWith("Http"))
        {
            var param = new object[] { RequestInformation.Request, _propertyName, _propertyIndex };
            _resultString = (string)_targetMethod.Invoke(_target, param);
        }
        else
        {
            object[] param = null;
            var info = _targetMethod.GetParameters();
            if (info.Length > 1)
                throw new InvalidOperationException("custom methods with more than 1 parameter not allowed");
            if (info.Length == 1)
                param = new[] { RemoteBaseClass.Deserialize(RequestInformation.Request, info[0].ParameterType) };
            if (_targetMethod.ReturnType == typeof(void))
            {
                _targetMethod.Invoke(_target, param);
                // Gives a void call a non-empty result, so the client still receives a body.
                _result = true;
            }
            else
            {
                _result = _targetMethod.Invoke(_target, param);
            }
        }

        return this;
    }

    /// <summary>
    /// A non-null _result is serialized and replaces any handler string; otherwise the handler's
    /// string, possibly empty, is returned.
    /// </summary>
    public string GetResult()
    {
        if (!_authorized) throw new UnauthorizedAccessException();
        if (_result != null)
            _resultString = RemoteBaseClass.Serialize(_result, false, false);
        return _resultString;
    }
}
