/*
 * Generic function for text whose stored CurrentValue is always ciphertext, produced with a
 * password and protection scope fixed at construction. SetValue encrypts incoming text before
 * handing it to the base. If encryption fails, the stored value is reset to null text.
 * CurrentTextValue decrypts on every read. It returns null text whenever the stored value is null,
 * of the wrong type, or cannot be decrypted, so callers see failure as a null TxtValue rather than
 * an exception.
 */
using System;
using PRIRORA.NetworkTypes;
using PRIRORA.AssignerLib;
using PRIRORA.Severity;
using PRIRORA.TalbeVik.Cryptography;

namespace PRIRORA.GenericFunctionLib
{
    // A text GenericFunction that stores it's value encrypted.
    public abstract class EncryptedTextGenericFunction : GenericFunction
    {
        private static readonly SeverityTraceSource Log = new SeverityTraceSource("EncryptedTextGenericFunction", System.Diagnostics.SourceLevels.Information);

        private readonly string password;
        private readonly ProtectionScope protectionScope;

        /// <summary>
        /// The initial text is encrypted before the base constructor sees it, so even the initial
        /// value held by the base is ciphertext. Password and scope are kept because every later
        /// encrypt and decrypt must use the same pair.
        /// </summary>
        protected EncryptedTextGenericFunction(TextValueEventArgs initValue, string password = null, ProtectionScope protectionScope = ProtectionScope.PerProductPerUserPerMachine) : base(new TextValueEventArgs(Cryptography.CryptographyProvider.Encrypt(initValue.TxtValue, password, protectionScope)), false)
        {
            this.password = password;
            this.protectionScope = protectionScope;
        }

        private string Password => password;

        private ProtectionScope ProtectionScope => protectionScope;

        public override void SetValue(ValueEventArgs desiredDisplayVal, bool dontIgnoreOnRecallThread = false, FunctionNewValueOrigin valueOrigin = FunctionNewValueOrigin.Unknown)
        {
            // Only TextValueEventArgs are accepted. Any other type is logged and dropped, and the
            // stored value stays unchanged.
            if (desiredDisplayVal is TextValueEventArgs newTextProperty)
            {
                try
                {
                    var stepping = new TextValueEventArgs(Cryptography.CryptographyProvider.Encrypt(newTextProperty.TxtValue, Password, ProtectionScope));
                    base.SetValue(stepping, dontIgnoreOnRecallThread, valueOrigin);
                }
                catch (System.Security.Cryptography.CryptographicException e)
                {
                    // A CryptographicException stores null text instead of keeping the old value.
                    // CurrentTextValue treats that null as the marker of a failed encryption.
                    var devInput = new TextValueEventArgs((string)null);
                    base.SetValue(devInput, dontIgnoreOnRecallThread, valueOrigin);
                    Log.TraceEvent(System.Diagnostics.TraceEventType.Error, "Failed to set value with {0}. Resetting value.", e);
                }
            }
            else
            {
                Log.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Value to set must be a TextValueEventArgs");
            }
        }

        public TextValueEventArgs CurrentTextValue
        {
            get
            {
                try
                {
                    if (CurrentValue is TextValueEventArgs encryptedVal)
                    {
                        // A null ciphertext can only come from the reset in SetValue, so it is
                        // reported as a failed earlier encryption instead of being passed to
                        // Decrypt.
                        if (encryptedVal.TxtValue == null)
                        {
                            throw new InvalidOperationException("A previous encryption operation failed.");
                        }

                        return new TextValueEventArgs(Cryptography.CryptographyProvider.Decrypt(encryptedVal.TxtValue, Password, ProtectionScope));
                    }

                    throw new InvalidOperationException("CurrentValue is not a TextValueEventArgs");
                }
                catch (Exception e)
                {
                    Log.TraceEvent(System.Diagnostics.TraceEventType.Error, "Failed to get CurrentTextValue with {0}", e);
                    // Every failure path, including decryption errors, ends here and yields null
                    // text rather than throwing to the caller.
                    return new TextValueEventArgs((string)null);
                }
            }
        }
    }
}
