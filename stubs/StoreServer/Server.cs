// Stand-in for the store (delivery services) server: discovery, endpoints, resources, icons, subscriptions, launch files,
// sessions, token validation, web and NGS cookies, analytics tickets, content and file-sync sign-on, record launch, connection leasing and device registration
// (the push hub is PushHub), computed from the data file and the request.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;
using Newtonsoft.Json.Linq;
using Obrotro.DeliveryServices.DazzleResources.Contract;
using Obrotro.DeliveryServices.Mvc.Contract;
using Obrotro.DeliveryServices.ResourcesCommon.Contract.DataTransferObjects;
using Obrotro.DeliveryServices.ResourcesCommon.Contract.DataTransferObjects.SessionState;
using Obrotro.DeliveryServices.ResourcesHelpers;
using LaunchParameters = ReceiverLaunchParametersDto.ReceiverLaunchParametersDto;

namespace StoreServer
{
    /// <summary>
    /// Serves one store under http://127.0.0.1:{port}/Obrotro/Store. Subscriptions, powered-on desktops and recorded
    /// launches are kept while it runs; its sessions are those the session engine still records.
    /// </summary>
    public class Server
    {
        private const string StorePath = "/Obrotro/Store";
        private const string MediaType = "application/vnd.obrotro.";
        private const string DesktopType = "Obrotro.MPS.Desktop";

        private readonly StoreData _data;
        private readonly Dictionary<string, byte[]> _icons = new Dictionary<string, byte[]>();
        private readonly Dictionary<string, string> _iconOf = new Dictionary<string, string>();
        private readonly HashSet<string> _subscribed = new HashSet<string>();
        private readonly Dictionary<string, List<SubscriptionPropertyDto>> _subscriptionData = new Dictionary<string, List<SubscriptionPropertyDto>>();
        private readonly Dictionary<string, DateTime> _poweredOnAt = new Dictionary<string, DateTime>();
        private readonly Dictionary<string, int> _launchCounts = new Dictionary<string, int>();
        private readonly Dictionary<string, SessionDto> _sessions = new Dictionary<string, SessionDto>();
        private readonly Dictionary<string, JObject> _devices = new Dictionary<string, JObject>();
        private readonly PushHub _hub = new PushHub();
        private readonly XmlDocument _elements = new XmlDocument();
        private HttpListener _listener;

        public string BaseUrl { get; private set; }

        public Server(string dataFile)
        {
            using (var stream = File.OpenRead(dataFile))
            {
                _data = XmlParser<StoreData>.Parse(stream);
            }
            foreach (var resource in _data.Resources.Resources)
            {
                if (resource.Icon != null)
                {
                    byte[] bytes = File.ReadAllBytes(Path.Combine(Path.GetDirectoryName(dataFile), resource.Icon.Url));
                    string hash = string.Concat(SHA1.Create().ComputeHash(bytes).Take(8).Select(b => b.ToString("x2")));
                    _icons[hash] = bytes;
                    _iconOf[resource.Id] = hash;
                }
                if (resource.SubscriptionStatus == SubscriptionStatusDto.Subscribed)
                {
                    _subscribed.Add(resource.Id);
                }
            }
        }

        /// <summary>
        /// Starts listening on 127.0.0.1; port 0 takes a free port. Returns the port.
        /// </summary>
        public int Start(int port)
        {
            if (port == 0)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            BaseUrl = "http://127.0.0.1:" + port + StorePath;
            _listener = new HttpListener();
            _listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            _listener.Start();
            _hub.Start();
            new Thread(Serve) { IsBackground = true }.Start();
            return port;
        }

        public void Stop()
        {
            _listener.Close();
            _hub.Stop();
        }

        private void Serve()
        {
            while (_listener.IsListening)
            {
                try
                {
                    Respond(_listener.GetContext());
                }
                // A reply to a request the listener has answered itself (411 to a POST without Content-Length) cannot be
                // written; serving goes on.
                catch (ObjectDisposedException e) when (e.ObjectName != typeof(HttpListenerResponse).FullName)
                {
                    return;
                }
                catch (Exception ex) when (_listener.IsListening)
                {
                    Console.WriteLine(ex.Message);
                }
                catch (Exception)
                {
                    return;
                }
            }
        }

        private void Respond(HttpListenerContext context)
        {
            Reply reply;
            try
            {
                reply = Handle(context.Request);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                reply = new Reply(500, "text/plain", Encoding.UTF8.GetBytes(ex.Message));
            }
            Console.WriteLine("{0} {1} -> {2}", context.Request.HttpMethod, context.Request.Url.PathAndQuery, reply.Status);
            context.Response.StatusCode = reply.Status;
            if (reply.ContentType != null)
            {
                context.Response.ContentType = reply.ContentType;
            }
            foreach (var header in reply.Headers)
            {
                context.Response.Headers[header.Key] = header.Value;
            }
            context.Response.ContentLength64 = reply.Body.Length;
            context.Response.OutputStream.Write(reply.Body, 0, reply.Body.Length);
            context.Response.Close();
        }

        private Reply Handle(HttpListenerRequest request)
        {
            // An image request may carry its query escaped into the path ("/32/%3FclientName=..."): cut it off.
            string path = Uri.UnescapeDataString(request.Url.AbsolutePath).Split('?')[0];
            if (!path.StartsWith(StorePath + "/", StringComparison.OrdinalIgnoreCase))
            {
                return NotFound;
            }
            string[] s = path.Substring(StorePath.Length).Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            string route = request.HttpMethod + " " + string.Join("/", s.Take(2));
            string baseUrl = "http://" + request.Url.Authority + StorePath;
            byte[] body;
            using (var input = new MemoryStream())
            {
                request.InputStream.CopyTo(input);
                body = input.ToArray();
            }

            if (s.Length > 0 && s[0] == "devices")
            {
                return Devices(request.HttpMethod, s, body, request.Headers["Obrotro-UserId"]);
            }
            switch (route)
            {
                case "GET discovery":
                    return Discovery(baseUrl);
                case "GET endpoints":
                    var storeEndpoints = new List<(string Id, string Url)> { ("ListResources", baseUrl + "/resources/v2"), ("ListSessions", baseUrl + "/sessions/v1"),
                        ("CasTicket", baseUrl + "/auth/casticket"), ("WebUIAuthentication", baseUrl + "/auth/cookies"), ("WebSaaSPolicy", baseUrl + "/auth/ngs") };
                    // A cloud store's endpoint list names its web store (not served here) and, in a header, the store instance.
                    if (_data.Cloud)
                    {
                        storeEndpoints.Add(("WebUI", baseUrl + "/web/"));
                    }
                    Reply endpointList = Endpoints(storeEndpoints.ToArray());
                    if (_data.Cloud)
                    {
                        endpointList.Headers["X-StoreFront-InstanceId"] = _data.Srid;
                    }
                    return endpointList;
                case "GET auth/endpoints":
                    return Endpoints(("TokenValidationService", baseUrl + "/auth/validate/{tokenValidationServiceId}"));
                // Any request under auth/validate returns the data file's user. The token in the
                // path is never read, so every token validates, unlike a token validation service,
                // which checks it.
                case "GET auth/validate":
                    return Xml(_data.User, "application/xml");
                case "GET iws/endpoints":
                    return Endpoints(("DeviceManagement", baseUrl + "/devices"), ("ApplicationDeregistration", baseUrl + "/devices/{id}/applications/{applicationIdentifier}"),
                        ("SignalRHub", _hub.Url));
                case "POST content/sharefile":
                    return ShareFileSignOn(Encoding.UTF8.GetString(body));
                case "POST content/sso":
                    return ContentSso(Encoding.UTF8.GetString(body));
                case "POST auth/cookies":
                    // Each call sets a new random cookie value. No credentials are read or checked
                    // before the session cookie is handed out.
                    return Cookie("ObrotroWebSession", "/Obrotro/Store", request.Headers["X-Obrotro-IsUsingHTTPS"] == "Yes");
                case "GET auth/ngs":
                    return Cookie("NGSSession", "/", false);
                case "POST auth/casticket":
                    return CasTicket(baseUrl);
                case "GET resources/v2" when s.Length == 2:
                    _data.Resources.Resources.ForEach(r => Decorate(r, baseUrl));
                    // The pre-launch scope lists only the resources published for pre-launch (keyword PreLaunch).
                    return request.QueryString["Scope"] == "$PRELAUNCH$"
                        ? Xml(new ResourcesDto { Result = _data.Resources.Result, ResultSpecified = _data.Resources.ResultSpecified, Resources = _data.Resources.Resources.Where(r => r.Keywords != null && r.Keywords.Contains("PreLaunch")).ToList() }, MediaType + "resources+xml")
                        : Xml(_data.Resources, MediaType + "resources+xml");
                case "GET resources/v2" when s.Length == 3:
                    ResourceDto resource = Find(s[2]);
                    return resource == null ? NotFound : Xml(Decorate(resource, baseUrl), MediaType + "resources+xml");
                case "POST resources/v2" when s.Length == 4 && s[2] == "subscriptions":
                    return Subscribe(s[3], XmlParser<SubscriptionUpdateDto>.Parse(new MemoryStream(body)));
                case "POST resources/v2" when s.Length == 5 && s[3] == "launch" && s[4] == "ica":
                    return Xml(Launch(s[2], XmlParser<LaunchParameters>.Parse(new MemoryStream(body)), baseUrl), MediaType + "launchresult+xml");
                case "POST resources/v2" when s.Length == 4 && s[3] == "recordlaunch":
                    return RecordLaunch(s[2]);
                case "GET images/v1" when s.Length >= 4 && _icons.ContainsKey(s[2]):
                    return Image(_icons[s[2]], s[3] == "image" && s.Length > 4 ? int.Parse(s[4]) : 0);
                case "POST sessions/v1":
                    return Xml(Sessions(), "application/xml");
                case "GET leasing/endpoints":
                    return Endpoints(("CallHome", baseUrl + "/leasing/callhome"), ("Properties", baseUrl + "/leasing/properties"));
                case "GET leasing/properties":
                    return Json(new JObject(new JProperty("properties", JObject.FromObject(_data.Lease))));
                case "POST leasing/callhome":
                    return CallHome(JObject.Parse(Encoding.UTF8.GetString(body)), request.Headers["Obrotro-CustomerId"]);
                default:
                    return NotFound;
            }
        }

        /// <summary>
        /// The discovery document: the store and auth endpoint lists, the leasing service, and the store's service record.
        /// </summary>
        private Reply Discovery(string baseUrl)
        {
            XNamespace sr = "http://www.obrotro.com/ServiceRecord";
            var doc = new XElement("discovery",
                new XElement("End-point", baseUrl + "/endpoints"),
                new XElement("AuthEnd-point", baseUrl + "/auth/endpoints"),
                new XElement("EndpointsService", new XAttribute("name", "leasingService"), baseUrl + "/leasing/endpoints"),
                new XElement("EndpointsService", new XAttribute("name", "deviceRegistration"), baseUrl + "/iws/endpoints"),
                new XElement(sr + "Services",
                    new XElement(sr + "Service", new XAttribute("type", "store"),
                        new XElement(sr + "SRID", _data.Srid),
                        new XElement(sr + "Name", _data.Name),
                        new XElement(sr + "Address", baseUrl + "/discovery"))));
            return new Reply(200, MediaType + "discovery+xml", Encoding.UTF8.GetBytes(doc.ToString()));
        }

        private static Reply Endpoints(params (string Id, string Url)[] endpoints)
        {
            var dto = new EndpointsDto { Endpoints = endpoints.Select(e => new EndpointDto { Id = e.Id, Url = e.Url }).ToList() };
            return Xml(dto, MediaType + "endpoints+xml");
        }

        private ResourceDto Find(string id)
        {
            return _data.Resources.Resources.FirstOrDefault(r => r.Id == id);
        }

        /// <summary>
        /// Sets the links of a resource for this server's address, and its subscription state and data.
        /// </summary>
        private ResourceDto Decorate(ResourceDto resource, string baseUrl)
        {
            string self = baseUrl + "/resources/v2/" + Uri.EscapeDataString(resource.Id);
            bool subscribed = resource.Mandatory == true || _subscribed.Contains(resource.Id);
            resource.Link = new LinkDto { Url = self };
            resource.LaunchIca = new LinkDto { Url = self + "/launch/ica" };
            // Mandatory resources carry no subscription link; the client builds .../subscriptions/{id} itself.
            resource.SubscriptionActions = resource.Mandatory == true ? null : new LinkDto { Url = baseUrl + "/resources/v2/subscriptions/" + Uri.EscapeDataString(resource.Id) };
            if (_iconOf.TryGetValue(resource.Id, out string hash))
            {
                resource.Icon = new LinkDto { Url = baseUrl + "/images/v1/" + hash + "/icon" };
                resource.Image = new LinkDto { Url = baseUrl + "/images/v1/" + hash + "/image" };
            }
            if (resource.Keywords != null && resource.Keywords.Contains("ShareFileUI"))
            {
                resource.AccessOneTimeTicket = new LinkDto { Url = baseUrl + "/content/sharefile" };
            }
            resource.SubscriptionStatus = subscribed ? SubscriptionStatusDto.Subscribed : SubscriptionStatusDto.Unsubscribed;
            resource.SubscriptionData = subscribed && _subscriptionData.TryGetValue(resource.Id, out var properties) ? new SubscriptionPropertiesDto { Properties = properties } : null;
            XmlElement recordLaunch = _elements.CreateElement("recordlaunch");
            recordLaunch.InnerText = self + "/recordlaunch";
            resource.OtherElements = (resource.OtherElements ?? new XmlElement[0]).Where(e => e.Name != "recordlaunch").Concat(new[] { recordLaunch }).ToArray();
            return resource;
        }

        /// <summary>
        /// Adds, removes or updates a subscription. Removing or updating one that does not exist, removing a mandatory
        /// resource, or adding one whose workflow asks without an answer, is a conflict.
        /// </summary>
        private Reply Subscribe(string id, SubscriptionUpdateDto update)
        {
            ResourceDto resource = Find(id);
            if (resource == null)
            {
                return NotFound;
            }
            bool subscribed = resource.Mandatory == true || _subscribed.Contains(id);
            _subscriptionData.TryGetValue(id, out var properties);
            // A resource whose subscription asks (an interactive workflow) is added only with the user's answer.
            if (update.UpdateType == SubscriptionUpdateTypeDto.Add && resource.WorkflowEnabled == true && resource.WorkflowWithoutClientInteraction != true
                && (update.Properties == null || update.Properties.Count == 0))
            {
                return Xml(new SubscriptionConflictDto { Reason = "MissingSubscriptionReasonAnswer" }, MediaType + "subscriptionconflict+xml");
            }
            if (update.UpdateType != SubscriptionUpdateTypeDto.Add && (!subscribed || (update.UpdateType == SubscriptionUpdateTypeDto.Remove && resource.Mandatory == true)))
            {
                var conflict = new SubscriptionConflictDto { Reason = subscribed ? "MandatoryResource" : "NotSubscribed", Properties = properties };
                return Xml(conflict, MediaType + "subscriptionconflict+xml");
            }
            if (update.UpdateType == SubscriptionUpdateTypeDto.Remove)
            {
                _subscribed.Remove(id);
                _subscriptionData.Remove(id);
            }
            else
            {
                _subscribed.Add(id);
                if (update.Properties != null && update.Properties.Count > 0)
                {
                    _subscriptionData[id] = properties = update.Properties;
                }
            }
            Console.WriteLine("{0} {1} by {2} ({3})", update.UpdateType, id, update.ClientName, update.ClientAddress);
            bool nowSubscribed = update.UpdateType != SubscriptionUpdateTypeDto.Remove;
            var result = new SubscriptionResultDto
            {
                Status = nowSubscribed ? SubscriptionStatusDto.Subscribed : SubscriptionStatusDto.Unsubscribed,
                Properties = nowSubscribed ? properties : null
            };
            return Xml(result, MediaType + "subscriptionresult+xml");
        }

        /// <summary>
        /// Answers a launch: an error for a missing or disabled resource or when the session limit is reached, a retry while a
        /// desktop powers on, otherwise an ICA file for the resource and the client, in a new or the resource's existing session.
        /// </summary>
        private LaunchResultDto Launch(string id, LaunchParameters parameters, string baseUrl)
        {
            ResourceDto resource = Find(id);
            string launchUrl = baseUrl + "/resources/v2/" + Uri.EscapeDataString(id) + "/launch/ica";
            if (resource == null || resource.Enabled == false)
            {
                return LaunchError("AppRemoved");
            }
            bool desktop = resource.Type == DesktopType;
            if (desktop && _data.DesktopPowerOn > 0)
            {
                if (!_poweredOnAt.TryGetValue(id, out DateTime readyAt))
                {
                    _poweredOnAt[id] = readyAt = DateTime.UtcNow.AddSeconds(_data.DesktopPowerOn);
                }
                if (readyAt > DateTime.UtcNow)
                {
                    var retry = new LaunchResultDto.RetryDetail { After = (int)Math.Ceiling((readyAt - DateTime.UtcNow).TotalSeconds), Url = launchUrl, Reason = "powering-on" };
                    return new LaunchResultDto { Status = LaunchResultDto.LaunchStatus.Retry, ResultDetail = new LaunchResultDto.Detail { Retry = retry } };
                }
            }
            List<SessionDto> sessions = Sessions();
            SessionDto session = sessions.FirstOrDefault(x => x.InitialAppResourceId == id);
            if (session == null)
            {
                if (sessions.Count >= _data.MaxSessions)
                {
                    return LaunchError("NoMoreActiveSessions");
                }
                session = new SessionDto { Id = Guid.NewGuid().ToString(), InitialApp = resource.PublisherResourceId, InitialAppResourceId = id, LaunchIca = new LinkDto { Url = launchUrl } };
                _sessions[id] = session;
            }
            var ica = new List<string>
            {
                "[Encoding]", "InputEncoding=UTF8", "",
                "[WFClient]", "ClientName=" + parameters.ClientName, "ClientAddress=" + parameters.ClientAddress, "RemoveICAFile=yes", "",
                "[ApplicationServers]", resource.PublisherResourceId + "=", "",
                "[" + resource.PublisherResourceId + "]",
                "Address=" + _data.IcaAddress,
                "InitialProgram=#" + resource.PublisherResourceId,
                "Title=" + resource.Title,
                "LaunchReference=" + session.Id,
                "TransportDriver=TCP/IP",
                "WinStationDriver=ICA 3.0"
            };
            ica.AddRange(desktop
                ? new[] { "DesktopViewer-ForceFullScreenStartup=" + (parameters.Display == ReceiverLaunchParametersDto.DisplayTypeDto.Windowed ? "Off" : "On"), "ConnectionBar=" + (parameters.ShowDesktopViewer == true ? "1" : "0") }
                : new[] { "TWIMode=On" });
            if (!string.IsNullOrEmpty(parameters.StartIfdcd))
            {
                ica.Add("StartIFDCD=" + parameters.StartIfdcd);
            }
            return new LaunchResultDto { Status = LaunchResultDto.LaunchStatus.OK, ResultDetail = new LaunchResultDto.Detail { Ica = string.Join("\r\n", ica) + "\r\n" } };
        }

        /// <summary>
        /// The sessions launched here whose session-engine stand-in record "&lt;initial app&gt;.session" is still in the folder
        /// DAZZLE_SESSION_ENGINE_DIR names (none without it).
        /// </summary>
        private List<SessionDto> Sessions()
        {
            string folder = Environment.GetEnvironmentVariable("DAZZLE_SESSION_ENGINE_DIR");
            return _sessions.Values.Where(x => !string.IsNullOrEmpty(folder) && File.Exists(Path.Combine(folder, x.InitialApp + ".session"))).ToList();
        }

        private static LaunchResultDto LaunchError(string errorId)
        {
            return new LaunchResultDto { Status = LaunchResultDto.LaunchStatus.Failed, ResultDetail = new LaunchResultDto.Detail { Error = new LaunchResultDto.ErrorDetail { Id = errorId } } };
        }

        /// <summary>
        /// A new analytics event-hub token for the store's user, valid for a week (expiry in Unix seconds).
        /// </summary>
        private Reply CasTicket(string baseUrl)
        {
            var ticket = new XElement("ticketresponse", new XAttribute("status", "success"),
                new XElement("eventHubEndpoint", baseUrl.Replace("http://", "sb://") + "/analytics"),
                new XElement("eventHubToken", Guid.NewGuid().ToString("N")),
                new XElement("user", _data.User.UserName),
                new XElement("expiry", DateTimeOffset.UtcNow.AddDays(7).ToUnixTimeSeconds()));
            return new Reply(200, MediaType + "ticketresponse+xml", Encoding.UTF8.GetBytes(ticket.ToString()));
        }

        /// <summary>
        /// The workspace device registry: POST devices registers (or, with a known "id", updates) a device of the calling
        /// user; DELETE devices/{id}/applications/{app} removes the device's registration of that application.
        /// </summary>
        private Reply Devices(string method, string[] s, byte[] body, string userId)
        {
            if (string.IsNullOrEmpty(userId))
            {
                return new Reply(401, "application/json", Encoding.UTF8.GetBytes("{\"detail\":\"no user\"}"));
            }
            if (method == "POST" && s.Length == 1)
            {
                JObject device = JObject.Parse(Encoding.UTF8.GetString(body));
                string missing = new[] { "token", "type", "name", "application.applicationIdentifier" }.FirstOrDefault(p => string.IsNullOrEmpty((string)device.SelectToken(p)));
                if (missing != null)
                {
                    var problem = new JObject(new JProperty("detail", "Missing property"), new JProperty("type", "validation"),
                        new JProperty("parameters", new JArray(new JObject(new JProperty("property", missing)))));
                    return new Reply(400, "application/json", Encoding.UTF8.GetBytes(problem.ToString()));
                }
                string id = (string)device["id"];
                bool known = !string.IsNullOrEmpty(id) && _devices.ContainsKey(id);
                id = string.IsNullOrEmpty(id) ? Guid.NewGuid().ToString() : id;
                device["id"] = id;
                device["userId"] = userId;
                _devices[id] = device;
                Console.WriteLine("Device {0} ({1}) of {2} registered", id, device["name"], userId);
                return known ? new Reply(204, null, new byte[0]) : Json(new JObject(new JProperty("id", id)), 201);
            }
            if (method == "DELETE" && s.Length == 4 && s[2] == "applications"
                && _devices.TryGetValue(s[1], out JObject registered) && (string)registered.SelectToken("application.applicationIdentifier") == s[3])
            {
                _devices.Remove(s[1]);
                return new Reply(204, null, new byte[0]);
            }
            return NotFound;
        }

        /// <summary>
        /// Content single sign-on: the posted content address comes back with a one-time ticket for the user's workspace.
        /// </summary>
        private Reply ContentSso(string contentUrl)
        {
            if (!Uri.TryCreate(contentUrl.Trim(), UriKind.Absolute, out Uri content))
            {
                return new Reply(400, "text/plain", Encoding.UTF8.GetBytes("not a content address"));
            }
            string ticketed = content.AbsoluteUri + (content.Query.Length > 0 ? "&" : "?") + "ticket=" + Guid.NewGuid().ToString("N");
            return new Reply(200, "text/plain; charset=utf-8", Encoding.UTF8.GetBytes(ticketed));
        }

        /// <summary>
        /// The file-sync app's sign-on: its SSO data (as published with it) is exchanged for a one-time token, handed back
        /// as the secondary token.
        /// </summary>
        private Reply ShareFileSignOn(string ssoData)
        {
            bool known = _data.Resources.Resources.Any(r => r.OtherElements != null && r.OtherElements
                .Any(e => e.Name == "accessssodata" && e["ssodata"]?.InnerText == ssoData));
            var reply = new Reply(known ? 200 : 403, "text/plain", new byte[0]);
            if (known)
            {
                reply.Headers["X-Obrotro-SecondaryToken"] = Guid.NewGuid().ToString("N");
            }
            return reply;
        }

        /// <summary>
        /// A new session cookie of the web store (or of the secure-browsing policy service, "NGS..."), marked Secure when
        /// the client says it uses HTTPS.
        /// </summary>
        private static Reply Cookie(string name, string path, bool secure)
        {
            var reply = new Reply(200, "text/plain", new byte[0]);
            reply.Headers["Set-Cookie"] = name + "=" + Guid.NewGuid().ToString("N") + "; path=" + path + "; HttpOnly" + (secure ? "; Secure" : "");
            return reply;
        }

        private Reply RecordLaunch(string id)
        {
            if (Find(id) == null)
            {
                return NotFound;
            }
            _launchCounts.TryGetValue(id, out int count);
            _launchCounts[id] = ++count;
            Console.WriteLine("Launch of {0} recorded ({1} so far)", id, count);
            return new Reply(204, null, new byte[0]);
        }

        /// <summary>
        /// The icon as stored, or scaled to size x size pixels.
        /// </summary>
        private static Reply Image(byte[] icon, int size)
        {
            if (size <= 0)
            {
                return new Reply(200, "image/png", icon);
            }
            using (var source = new Bitmap(new MemoryStream(icon)))
            using (var scaled = new Bitmap(source, size, size))
            using (var png = new MemoryStream())
            {
                scaled.Save(png, ImageFormat.Png);
                return new Reply(200, "image/png", png.ToArray());
            }
        }

        /// <summary>
        /// Grants the calling device leases for the lease-capable resources, valid for the store's lease period.
        /// </summary>
        private Reply CallHome(JObject request, string customerId)
        {
            var keys = _data.Resources.Resources
                .Select(r => r.OtherElements?.FirstOrDefault(e => e.Name == "clmetadata"))
                .Where(m => m?["leasesupported"]?.InnerText == "true")
                .Select(m => m["resourcekey"]?.InnerText);
            return Json(new JObject(
                new JProperty("endpointDeviceId", request["endpointDeviceId"]),
                new JProperty("customerId", customerId),
                new JProperty("leaseType", request.SelectToken("connectionLeaseTypes[0].leaseType")),
                new JProperty("expiresAt", DateTime.UtcNow.AddDays(_data.Lease.resourceLeaseValidityPeriodInDays).ToString("o")),
                new JProperty("resourceKeys", new JArray(keys))));
        }

        private static Reply Xml<T>(T value, string contentType)
        {
            using (var stream = new MemoryStream())
            {
                using (var writer = XmlWriter.Create(stream, new XmlWriterSettings { Encoding = new UTF8Encoding(false), Indent = true }))
                {
                    new XmlSerializer(typeof(T)).Serialize(writer, value);
                }
                return new Reply(200, contentType, stream.ToArray());
            }
        }

        private static Reply Json(JObject value, int status = 200)
        {
            return new Reply(status, "application/json", Encoding.UTF8.GetBytes(value.ToString()));
        }

        private static Reply NotFound => new Reply(404, "text/plain", new byte[0]);

        private class Reply
        {
            public readonly int Status;
            public readonly string ContentType;
            public readonly byte[] Body;
            public readonly Dictionary<string, string> Headers = new Dictionary<string, string>();

            public Reply(int status, string contentType, byte[] body)
            {
                Status = status;
                ContentType = contentType;
                Body = body;
            }
        }
    }
}
