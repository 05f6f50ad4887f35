/*
 * Options are set through SecureSettings.Initialize: the site and API addresses, the DPAPI entropy
 * and scope for Settings.dat, the default connect and disconnect keys, and the version that update
 * checks compare against.
 */
using System;
using System.Security.Cryptography;

namespace Telsavex.Core.Security
{
    public class SecureOptions
    {
        public string BrandName { get; set; } = string.Empty;
        public string HomeURL { get; set; } = string.Empty;
        public string AdmURL { get; set; } = string.Empty;
        public byte[] Entropy { get; set; } = Array.Empty<byte>();
        public DataProtectionScope Scope { get; set; }
        public string DefaultConnectSelected { get; set; } = string.Empty;
        public string DefaultDisConnectSelected { get; set; } = string.Empty;
        public string AppVersion { get; set; } = string.Empty;
    }
}
