using System.Security.Cryptography;
using System.Text;

#if VAIOTMTOOLKIT
namespace VAIOTmToolkit.Utility
#elif OBVOVIKTOOLKIT
namespace ObvoVikToolkit.Utility
#else
namespace PELVOVANTmToolkit.Utility
#endif
{
    /// <summary>
    /// The anti-tamper answer shared by hosts and modules: the lowercase hex MD5 of the UTF-8
    /// text; null gives an empty string.
    /// </summary>
    public class AntiTamper
    {
        public string Encrypt(string validStr)
        {
            if (validStr == null)
                return string.Empty;

            using (MD5 md5 = MD5.Create())
            {
                byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(validStr));
                StringBuilder sb = new StringBuilder();
                foreach (byte b in hash)
                {
                    sb.AppendFormat("{0:x2}", b);
                }
                return sb.ToString();
            }
        }
    }
}
