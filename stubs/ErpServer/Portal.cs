// Stands in for the vendor portal: device registration by a code sent to the user's phone or
// e-mail (written to the console and to codes/<phone>.txt in the data directory instead of an
// SMS), and the connections of the registered user, all pointing at this server under their
// customer codes (and a single sign-on connection at its sign-in stand-in).
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using Newtonsoft.Json;
using PriraLix.MobileErp.Models;
using PriraLix.MobileErp.Start;

namespace PriraLix.MobileErp.ErpServer
{
    public class Portal
    {
        readonly Store store;

        public Portal(Store store)
        {
            this.store = store;
        }


        UserDef find(string who)
        {
            who = (who ?? "").TrimStart('-');
            return who.Length == 0 ? null : store.Set.Users.FirstOrDefault(u => who.Equals(u.Phone, StringComparison.OrdinalIgnoreCase) || who.Equals(u.Email, StringComparison.OrdinalIgnoreCase));
        }

        string codeFile(string who) =>
            Path.Combine(store.DataDir, "codes", string.Concat(who.Select(c => Path.GetInvalidFileNameChars().Contains(c) ? '_' : c)) + ".txt");

        /// <summary>
        /// The body is the JSON string of the encrypted login data. Without a code, a new code is
        /// sent (a Google account needs none: its code is derived from the address); with one, it
        /// is checked and the device is bound to the user. A reload finds the user by the device.
        /// </summary>
        public string Connections(string body, string baseUrl, bool reload)
        {
            var login = JsonConvert.DeserializeObject<LoginData>(StringCrypto.DecryptString(JsonConvert.DeserializeObject<string>(body)));
            var phone = StringCrypto.DecryptString(login.PhoneNum) ?? "";
            var device = StringCrypto.DecryptString(login.DeviceId) ?? "";
            var code = StringCrypto.DecryptString(login.ConfirmationCode);
            // Every answer carries a connection list, empty unless the user is let in: an
            // enterprise login reads the list of each portal's first answer.
            var res = new PortalConnections { Connections = new System.Collections.Generic.List<PortalConnectionData>() };
            lock (store)
            {
                var user = reload ? find(store.St.Devices.TryGetValue(device, out var who) ? who : null) : find(phone);
                if (user == null)
                {
                    res.Message = reload ? "OK" : $"{phone.TrimStart('-')} is not registered";
                    return JsonConvert.SerializeObject(res);
                }
                if (!reload)
                {
                    var google = phone.StartsWith("--");
                    var file = codeFile(phone);
                    if (code == null)
                    {
                        res.Message = "OK";
                        if (google)
                            return JsonConvert.SerializeObject(res);
                        var sent = RandomNumberGenerator.GetInt32(0, 1000000).ToString("D6");
                        Directory.CreateDirectory(Path.GetDirectoryName(file));
                        File.WriteAllText(file, sent);
                        Console.WriteLine($"Confirmation code for {phone}: {sent}");
                        res.SmsSent = true;
                        res.Timestamp = StringCrypto.EncryptString(DateTime.UtcNow.ToString(Store.Format));
                        return JsonConvert.SerializeObject(res);
                    }
                    var expected = google ? StringCrypto.ComputeHash(phone.Substring(2)).Substring(5, 6)
                        : File.Exists(file) && File.GetLastWriteTimeUtc(file) > DateTime.UtcNow.AddMinutes(-15) ? File.ReadAllText(file) : null;
                    if (!(user.Enterprise && code.Length == 0) && code != expected)
                    {
                        res.Message = "WRONG";
                        return JsonConvert.SerializeObject(res);
                    }
                    if (File.Exists(file))
                        File.Delete(file);
                    store.St.Devices[device] = phone;
                    store.Save();
                }
                res.Message = "OK";
                res.sns = store.Set.Sns;
                // Each connection's ERP address is <server>/<customer>/PriraLixService.svc. Reached at
                // such an address (an enterprise configuration names it), the portal hands out the
                // connections at that address only.
                string url(ConnDef c) => new Uri(baseUrl).GetLeftPart(UriPartial.Authority) + "/" + c.CustomerCode + "/PriraLixService.svc";
                res.Connections = user.Connections.Where(c => new Uri(baseUrl).AbsolutePath == "/" || url(c) == baseUrl).Select(c => new PortalConnectionData
                {
                    Login = StringCrypto.EncryptString(c.Login),
                    PasswordHint = StringCrypto.EncryptString(c.PasswordHint ?? ""),
                    HasPassword = !string.IsNullOrEmpty(store.PasswordOf(c)),
                    ConnectionId = StringCrypto.EncryptString(c.Id),
                    ConnectionUrl = StringCrypto.EncryptString(url(c)),
                    ConnectionName = StringCrypto.EncryptString(c.Name ?? ""),
                    ChecksumHash = StringCrypto.ComputeHash(device + url(c) + c.Id),
                    AppName = StringCrypto.EncryptString(c.AppName ?? ""),
                    ServerVersion = store.Set.ServerVersion,
                    CustomerCode = StringCrypto.EncryptString(c.CustomerCode ?? ""),
                    OidcDefs = c.OidcDefs == null ? null : new UserOidcDefs { BaseUrl = baseUrl, Scopes = c.OidcDefs.Scopes, ClientId = c.OidcDefs.ClientId,
                        IdentClaimType = c.OidcDefs.IdentClaimType, TokenType = c.OidcDefs.TokenType, OidcId = c.OidcDefs.OidcId }
                }).ToList();
                return JsonConvert.SerializeObject(res);
            }
        }
    }
}
