// Stand-in for the Google Drive v3 service and its sign-in (token) endpoint, for the connector to run
// against here. It keeps files in memory, writes a service account key whose token_uri is its own
// /token, gives access tokens only for assertions signed by that key, and answers the file requests
// that Google.Apis makes: get, download, list with q, create, rename, delete and resumable upload.
//   mono DriveServer.exe http://127.0.0.1:5080/ key.json
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace PriraTor.Connectors.Google.Drive.Stubs
{
    public class DriveServer : IDisposable
    {
        public const string FOLDER_MIMETYPE = "application/vnd.google-apps.folder";
        private const string FILES_PATH = "/drive/v3/files";
        private const string UPLOAD_PATH = "/upload/drive/v3/files";

        // One clause of q; \G keeps the clauses joined by " and " from the start to the end.
        private static readonly Regex QUERY_CLAUSE = new Regex(@"\G(?:^| and )(?:'(?<parent>(?:[^'\\]|\\.)*)' in parents" +
            @"|trashed = false|mimeType (?<op>!?=) '(?<mime>(?:[^'\\]|\\.)*)'|name contains '(?<name>(?:[^'\\]|\\.)*)')");

        private readonly HttpListener _listener = new HttpListener();
        private readonly RSA _key = new RSACryptoServiceProvider(2048);
        private readonly HashSet<string> _tokens = new HashSet<string>();
        private readonly Dictionary<string, JObject> _uploads = new Dictionary<string, JObject>();

        public DriveServer(string prefix, string key_path)
        {
            RootId = NewId();
            Files[RootId] = new JObject {["id"] = RootId, ["name"] = "My Drive", ["mimeType"] = FOLDER_MIMETYPE};
            WriteKey(prefix, key_path);

            _listener.Prefixes.Add(prefix);
            _listener.Start();
            new Thread(Serve) {IsBackground = true}.Start();
        }

        public string RootId { get; }
        public Dictionary<string, JObject> Files { get; } = new Dictionary<string, JObject>();
        public Dictionary<string, byte[]> Contents { get; } = new Dictionary<string, byte[]>();

        public static void Main(string[] args)
        {
            using (new DriveServer(args[0], args[1]))
            {
                Console.WriteLine($"Google Drive stand-in at {args[0]}, its key in {args[1]}");
                Thread.Sleep(Timeout.Infinite);
            }
        }

        public void Dispose()
        {
            _listener.Close();
        }

        /// <summary>
        /// Keeps a new file or folder with its content, in the root when it names no parents.
        /// </summary>
        public string Add(JObject metadata, byte[] content = null)
        {
            var id = NewId();
            metadata["id"] = id;
            metadata["kind"] = "drive#file";
            metadata["mimeType"] = metadata["mimeType"] ?? "application/octet-stream";
            metadata["parents"] = new JArray(Parents(metadata).DefaultIfEmpty(RootId).Select(Resolve));
            Files[id] = metadata;
            if (content != null)
                Contents[id] = content;
            return id;
        }

        #region Private

        private void Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }

                try
                {
                    Handle(context.Request, context.Response);
                }
                catch (Exception ex)
                {
                    Reply(context.Response, 500, ex.Message);
                }
            }
        }

        private void Handle(HttpListenerRequest request, HttpListenerResponse response)
        {
            var path = request.Url.AbsolutePath;
            var body = ReadBody(request);

            if (path == "/token")
            {
                Token(Encoding.UTF8.GetString(body), response);
                return;
            }

            var authorization = request.Headers["Authorization"] ?? "";
            if (!authorization.StartsWith("Bearer ") || !_tokens.Contains(authorization.Substring(7)))
            {
                Reply(response, 401, "Request had invalid authentication credentials.");
                return;
            }

            if (path == UPLOAD_PATH && request.HttpMethod == "POST")
            {
                var uploadId = NewId();
                var metadata = body.Length == 0 ? new JObject() : JObject.Parse(Encoding.UTF8.GetString(body));
                metadata["mimeType"] = metadata["mimeType"] ?? request.Headers["X-Upload-Content-Type"];
                _uploads[uploadId] = metadata;
                response.Headers["Location"] =
                    request.Url.GetLeftPart(UriPartial.Authority) + UPLOAD_PATH + "?uploadType=resumable&upload_id=" + uploadId;
                Reply(response, 200, new JObject());
                return;
            }

            if (path == UPLOAD_PATH && request.HttpMethod == "PUT" && _uploads.TryGetValue(request.QueryString["upload_id"] ?? "", out var upload))
            {
                _uploads.Remove(request.QueryString["upload_id"]);
                Reply(response, 200, Files[Add(upload, body)]);
                return;
            }

            if (!path.StartsWith(FILES_PATH))
            {
                Reply(response, 404, "Not found: " + path);
                return;
            }

            var id = path.Length > FILES_PATH.Length ? Resolve(Uri.UnescapeDataString(path.Substring(FILES_PATH.Length + 1))) : null;
            if (id != null && !Files.ContainsKey(id))
            {
                Reply(response, 404, "File not found: " + id);
                return;
            }

            switch (request.HttpMethod)
            {
                case "GET" when id == null:
                    List(request.QueryString["q"] ?? "", response);
                    break;
                case "GET" when request.QueryString["alt"] == "media":
                    Reply(response, 200, Contents.TryGetValue(id, out var content) ? content : new byte[0], "application/octet-stream");
                    break;
                case "GET":
                    Reply(response, 200, Files[id]);
                    break;
                case "POST":
                    Reply(response, 200, Files[Add(JObject.Parse(Encoding.UTF8.GetString(body)))]);
                    break;
                case "PATCH":
                    Files[id].Merge(JObject.Parse(Encoding.UTF8.GetString(body)));
                    Reply(response, 200, Files[id]);
                    break;
                case "DELETE":
                    Delete(id);
                    Reply(response, 204, new byte[0], null);
                    break;
                default:
                    Reply(response, 405, "Method not allowed: " + request.HttpMethod);
                    break;
            }
        }

        /// <summary>
        /// Gives an access token for a JWT-bearer assertion that the key written signs.
        /// </summary>
        private void Token(string form, HttpListenerResponse response)
        {
            var fields = form.Split('&').Select(field => field.Split('='))
                .ToDictionary(field => field[0], field => Uri.UnescapeDataString(field.Length > 1 ? field[1] : ""));
            fields.TryGetValue("assertion", out var assertion);
            var parts = (assertion ?? "").Split('.');

            if (!fields.TryGetValue("grant_type", out var grantType) || grantType != "urn:ietf:params:oauth:grant-type:jwt-bearer" ||
                parts.Length != 3 || !_key.VerifyData(Encoding.ASCII.GetBytes(parts[0] + "." + parts[1]), Base64Url(parts[2]),
                    HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1))
            {
                Reply(response, 400, new JObject {["error"] = "invalid_grant", ["error_description"] = "Invalid JWT Signature."});
                return;
            }

            var token = Guid.NewGuid().ToString("N");
            _tokens.Add(token);
            Reply(response, 200, new JObject {["access_token"] = token, ["token_type"] = "Bearer", ["expires_in"] = 3600});
        }

        private void List(string query, HttpListenerResponse response)
        {
            var clauses = QUERY_CLAUSE.Matches(query).Cast<Match>().ToList();
            if (clauses.Sum(clause => clause.Length) != query.Length)
            {
                Reply(response, 400, "Invalid Value: q");
                return;
            }

            var files = Files.Values.Where(file => (string)file["id"] != RootId);
            foreach (var clause in clauses)
            {
                var parent = Resolve(Unescape(clause.Groups["parent"].Value));
                var mimeType = Unescape(clause.Groups["mime"].Value);
                var equal = clause.Groups["op"].Value == "=";
                var name = Unescape(clause.Groups["name"].Value);

                if (clause.Groups["parent"].Success)
                    files = files.Where(file => Parents(file).Contains(parent));
                else if (clause.Groups["mime"].Success)
                    files = files.Where(file => ((string)file["mimeType"] == mimeType) == equal);
                else if (clause.Groups["name"].Success)
                    files = files.Where(file => ((string)file["name"]).IndexOf(name, StringComparison.OrdinalIgnoreCase) >= 0);
            }

            Reply(response, 200, new JObject {["kind"] = "drive#fileList", ["files"] = new JArray(files)});
        }

        /// <summary>
        /// Deletes the item with all that it holds.
        /// </summary>
        private void Delete(string id)
        {
            foreach (var child in Files.Values.Where(file => Parents(file).Contains(id)).ToList())
                Delete((string)child["id"]);

            Files.Remove(id);
            Contents.Remove(id);
        }

        /// <summary>
        /// Writes a service account key, its private key as PKCS#8 PEM, which .NET Framework can't
        /// write itself.
        /// </summary>
        private void WriteKey(string prefix, string key_path)
        {
            var p = _key.ExportParameters(true);
            var rsaKey = Der(0x30, Integer(new byte[] {0}), Integer(p.Modulus), Integer(p.Exponent), Integer(p.D),
                Integer(p.P), Integer(p.Q), Integer(p.DP), Integer(p.DQ), Integer(p.InverseQ));
            var rsaEncryption = Der(0x30, Der(0x06, new byte[] {0x2A, 0x86, 0x48, 0x86, 0xF7, 0x0D, 0x01, 0x01, 0x01}), Der(0x05));
            var pkcs8 = Der(0x30, Integer(new byte[] {0}), rsaEncryption, Der(0x04, rsaKey));

            var key = new JObject
            {
                ["type"] = "service_account",
                ["project_id"] = "drive-stand-in",
                ["private_key_id"] = "stand-in",
                ["private_key"] = "-----BEGIN PRIVATE KEY-----\n" + Convert.ToBase64String(pkcs8) + "\n-----END PRIVATE KEY-----\n",
                ["client_email"] = "connector@drive-stand-in.iam.gserviceaccount.com",
                ["client_id"] = "1",
                ["token_uri"] = prefix.TrimEnd('/') + "/token"
            };
            File.WriteAllText(key_path, key.ToString());
        }

        private static byte[] Integer(byte[] value)
        {
            return Der(0x02, value[0] >= 0x80 ? new byte[] {0}.Concat(value).ToArray() : value);
        }

        private static byte[] Der(byte tag, params byte[][] parts)
        {
            var content = parts.SelectMany(part => part).ToArray();
            var length = content.Length < 0x80 ? new[] {(byte)content.Length}
                : content.Length < 0x100 ? new byte[] {0x81, (byte)content.Length}
                : new byte[] {0x82, (byte)(content.Length >> 8), (byte)content.Length};
            return new[] {tag}.Concat(length).Concat(content).ToArray();
        }

        private static byte[] Base64Url(string text)
        {
            text = text.Replace('-', '+').Replace('_', '/');
            return Convert.FromBase64String(text.PadRight(text.Length + (4 - text.Length % 4) % 4, '='));
        }

        private static byte[] ReadBody(HttpListenerRequest request)
        {
            var input = request.Headers["Content-Encoding"] == "gzip"
                ? new GZipStream(request.InputStream, CompressionMode.Decompress)
                : request.InputStream;
            using (var body = new MemoryStream())
            {
                input.CopyTo(body);
                return body.ToArray();
            }
        }

        private static void Reply(HttpListenerResponse response, int status, string message)
        {
            Reply(response, status, new JObject {["error"] = new JObject {["code"] = status, ["message"] = message}});
        }

        private static void Reply(HttpListenerResponse response, int status, JObject json)
        {
            Reply(response, status, Encoding.UTF8.GetBytes(json.ToString()), "application/json; charset=UTF-8");
        }

        private static void Reply(HttpListenerResponse response, int status, byte[] body, string content_type)
        {
            response.StatusCode = status;
            response.ContentType = content_type;
            response.ContentLength64 = body.Length;
            response.OutputStream.Write(body, 0, body.Length);
            response.Close();
        }

        private static IEnumerable<string> Parents(JObject file)
        {
            return file["parents"]?.Values<string>() ?? Enumerable.Empty<string>();
        }

        private string Resolve(string id)
        {
            return id == "root" ? RootId : id;
        }

        private static string Unescape(string text)
        {
            return Regex.Replace(text, @"\\(.)", "$1");
        }

        private static string NewId()
        {
            return Guid.NewGuid().ToString("N").Substring(0, 16);
        }

        #endregion
    }
}
