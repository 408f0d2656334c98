// Stand-in for the network between the program and its outside hosts: an HTTP proxy on a loopback
// port. It answers "CONNECT host:443" by ending TLS itself, with a certificate for the requested
// name signed by the stand-in's own CA (ca.pem / ca.key beside this file), and hands the plain
// HTTP on to the stand-in web host, which routes by request path. Plain "GET http://host/path"
// proxy requests are handed on as they are.
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace TorleLix.Stubs;

public sealed class TlsProxy : IDisposable
{
    private readonly TcpListener _listener;
    private readonly int _webPort;
    private readonly X509Certificate2 _ca;
    private readonly Dictionary<string, X509Certificate2> _certs = new();
    private readonly CancellationTokenSource _stop = new();

    public int Port => ((IPEndPoint)_listener.LocalEndpoint).Port;

    public TlsProxy(int port, int webPort, string caPemFile)
    {
        _webPort = webPort;
        _ca = LoadOrCreateCa(caPemFile);
        _listener = new TcpListener(IPAddress.Loopback, port);
        _listener.Start();
        _ = AcceptLoop();
    }

    /// <summary>
    /// The CA is made once and kept as PEM files, so that SSL_CERT_FILE can point at it.
    /// </summary>
    private static X509Certificate2 LoadOrCreateCa(string caPemFile)
    {
        var keyFile = Path.ChangeExtension(caPemFile, ".key");
        if (File.Exists(caPemFile) && File.Exists(keyFile))
            return X509Certificate2.CreateFromPemFile(caPemFile, keyFile);

        using var key = RSA.Create(2048);
        var req = new CertificateRequest("CN=TorleLix stand-in CA", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        req.CertificateExtensions.Add(new X509BasicConstraintsExtension(true, false, 0, true));
        req.CertificateExtensions.Add(new X509KeyUsageExtension(X509KeyUsageFlags.KeyCertSign | X509KeyUsageFlags.CrlSign, true));
        var ca = req.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(20));
        File.WriteAllText(caPemFile, ca.ExportCertificatePem() + "\n");
        File.WriteAllText(keyFile, key.ExportPkcs8PrivateKeyPem() + "\n");
        return ca;
    }

    private X509Certificate2 CertificateFor(string host)
    {
        lock (_certs)
        {
            if (_certs.TryGetValue(host, out var known)) return known;
            using var key = RSA.Create(2048);
            var req = new CertificateRequest("CN=" + host, key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            var san = new SubjectAlternativeNameBuilder();
            if (IPAddress.TryParse(host, out var ip)) san.AddIpAddress(ip); else san.AddDnsName(host);
            req.CertificateExtensions.Add(san.Build());
            req.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension([new Oid("1.3.6.1.5.5.7.3.1")], false));
            var serial = RandomNumberGenerator.GetBytes(12);
            using var signed = req.Create(_ca, DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(1), serial);
            var cert = X509CertificateLoader.LoadPkcs12(signed.CopyWithPrivateKey(key).Export(X509ContentType.Pkcs12), null);
            _certs[host] = cert;
            return cert;
        }
    }

    private async Task AcceptLoop()
    {
        while (!_stop.IsCancellationRequested)
        {
            TcpClient client;
            try { client = await _listener.AcceptTcpClientAsync(_stop.Token); }
            catch { return; }
            _ = Task.Run(() => Serve(client));
        }
    }

    private async Task Serve(TcpClient client)
    {
        using var _ = client;
        try
        {
            var stream = client.GetStream();
            var head = await ReadHead(stream);
            var requestLine = head.Split("\r\n")[0].Split(' ');
            using var web = new TcpClient();
            await web.ConnectAsync(IPAddress.Loopback, _webPort);
            var webStream = web.GetStream();
            if (requestLine[0] == "CONNECT")
            {
                var host = requestLine[1].Split(':')[0];
                await stream.WriteAsync("HTTP/1.1 200 Connection Established\r\n\r\n"u8.ToArray());
                using var tls = new SslStream(stream);
                await tls.AuthenticateAsServerAsync(CertificateFor(host));
                await Pipe(tls, webStream);
            }
            else
            {
                // "GET http://host/path HTTP/1.1": the web host takes the absolute form as it is.
                await webStream.WriteAsync(Encoding.ASCII.GetBytes(head));
                await Pipe(stream, webStream);
            }
        }
        catch (IOException) { }
        catch (System.Security.Authentication.AuthenticationException) { }
        catch (SocketException) { }
    }

    private static async Task<string> ReadHead(Stream stream)
    {
        var bytes = new List<byte>();
        var one = new byte[1];
        while (await stream.ReadAsync(one) == 1)
        {
            bytes.Add(one[0]);
            if (bytes.Count >= 4 && bytes[^1] == '\n' && bytes[^2] == '\r' && bytes[^3] == '\n' && bytes[^4] == '\r') break;
        }
        return Encoding.ASCII.GetString(bytes.ToArray());
    }

    private static async Task Pipe(Stream a, Stream b)
    {
        var up = a.CopyToAsync(b);
        var down = b.CopyToAsync(a);
        await Task.WhenAny(up, down);
    }

    public void Dispose()
    {
        _stop.Cancel();
        _listener.Stop();
    }
}
