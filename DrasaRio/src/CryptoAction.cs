using System;
using System.Security.Cryptography;

namespace DrasaRio {
	/// <summary>
	/// The Enum which will allow us to specify which type of operation to perform
	/// </summary>
    public enum CryptoAction
    {
        // <summary>
        // To encrypt the text
        // </summary>
        ActionEncrypt = 1,
        // <summary>
        // To decrypt the text
        // </summary>
        ActionDecrypt = 2
    }
}
