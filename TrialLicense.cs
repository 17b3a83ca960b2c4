/*
 * Keeps a trial expiry date for each version number as a value under one current-user registry
 * key. The value is stored as Base64 of the date's long-date text, encrypted with Triple DES in
 * CBC mode with zero padding. StartTrial writes a date 29 days ahead only when no value exists
 * yet. CheckTrialStatus decrypts the value, compares it with the current time and shows message
 * boxes, and ResetTrial deletes the value. Key bytes are chosen per version from StringTable, the
 * IV comes from one shared entry, and reading and writing use the same tables, so a value reads
 * back only under the same version number.
 */
using System;
using System.Text;
using Part.Text;

/* this class reads/writes (encrypted) registry entries containing the demo expiration date */
internal sealed class TrialLicense
{
    public TrialLicense(int version)
    {
        this.version = version;
        // The value name is a StringTable prefix followed by the version digits, so each version
        // has its own entry under the same key.
        this.valueName = StringTable.Get(1194996702) + this.version.ToString();
    }

    private int version;

    private string expirationDate = string.Empty;

    private string valueName = string.Empty;

    /// <summary>
    /// Uses local time plus 29 days in the current culture's long date pattern, which holds no time
    /// of day. Returns false when a value already exists or writing fails.
    /// </summary>
    public bool StartTrial()
    {
        // set the demoexpirationdate to 29 days from now
        System.DateTime d = System.DateTime.Now.AddDays(29);
        this.expirationDate = d.ToLongDateString();
        return this.StoreExpiration(this.expirationDate);
    }

    public string CheckTrialStatus()
    {
        try
        {
            string str = string.Empty;
            // A missing subkey makes OpenSubKey return null, and a missing value makes GetValue
            // return null. Either one leads to an exception that the empty catch turns into an
            // empty result.
            using (Microsoft.Win32.RegistryKey registryKey1 =
                Microsoft.Win32.Registry.CurrentUser.OpenSubKey(StringTable.Get(1194996683)))
            {
                // retrieve the encrypted demoexpirationdate
                str = (string) registryKey1.GetValue(this.valueName);
                // decrypt
                byte[] bKey;
                // Versions 1 to 9 each select a key, and any other version throws into the silent
                // catch. Triple DES accepts only 16- or 24-byte keys and an 8-byte IV, and other
                // lengths throw on assignment.
                switch (this.version)
                {
                    case 1:
                    {
                        bKey = ASCIIEncoding.ASCII.GetBytes(StringTable.Get(1194995406));
                        break;
                    }
                    case 2:
                    {
                        bKey = ASCIIEncoding.ASCII.GetBytes(StringTable.Get(1194995499));
                        break;
                    }
                    case 3:
                    {
                        bKey = ASCIIEncoding.ASCII.GetBytes(StringTable.Get(1194995600));
                        break;
                    }
                    case 4:
                    {
                        bKey = ASCIIEncoding.ASCII.GetBytes(StringTable.Get(1194994941));
                        break;
                    }
                    case 5:
                    {
                        bKey = ASCIIEncoding.ASCII.GetBytes(StringTable.Get(1194995034));
                        break;
                    }
                    case 6:
                    {
                        bKey = ASCIIEncoding.ASCII.GetBytes(StringTable.Get(1194995143));
                        break;
                    }
                    case 7:
                    {
                        bKey = ASCIIEncoding.ASCII.GetBytes(StringTable.Get(1194994220));
                        break;
                    }
                    case 8:
                    {
                        bKey = ASCIIEncoding.ASCII.GetBytes(StringTable.Get(1194994367));
                        break;
                    }
                    case 9:
                    {
                        bKey = ASCIIEncoding.ASCII.GetBytes(StringTable.Get(1194994506));
                        break;
                    }
                    default:
                    {
                        throw new System.Exception(StringTable.Get(1194996654));
                    }
                }

                byte[] bIV = ASCIIEncoding.ASCII.GetBytes(StringTable.Get(1194994655));
                byte[] buffer = Convert.FromBase64String(str);
                byte[] buffer2 = new byte[0];
                System.Security.Cryptography.TripleDES des = System.Security.Cryptography.TripleDES.Create();
                des.IV = bIV;
                des.Key = bKey;
                des.Mode = System.Security.Cryptography.CipherMode.CBC;
                des.Padding = System.Security.Cryptography.PaddingMode.Zeros;
                buffer2 = des.CreateDecryptor().TransformFinalBlock(buffer, 0, buffer.Length);
                str = ASCIIEncoding.ASCII.GetString(buffer2);
            }

            // ASCII encoding on write turned non-ASCII characters of the date into '?', and
            // decoding here keeps them as '?'. This replacement turns every '?' into 'ä' so a date
            // text whose only non-ASCII letter is 'ä' parses again.
            str = str.Replace('?', 'ä');

            // parsing the demoexpirationdate
            System.DateTime time = System.DateTime.Parse(str);
            // Days is the whole-day part of the remaining time, truncated toward zero. Example: a
            // trial started at 10:00 stores midnight 29 days later; a check at 10:00 the same day
            // finds 28 days 14 hours, so Days is 28 and the reminder branch runs on the first day.
            int num = time.Subtract(System.DateTime.Now).Days;
            // More than 28 days left returns empty with no message, 1 to 28 days shows and returns
            // the remaining-days text, and 0 or fewer days shows a yes/no box.
            if (num > 28)
            {
                // this installation is not next to expiring, return no string meaning no notification
                return string.Empty;
            }
            else if ((0 < num) && (num <= 28))
            {
                // next to expiring, return a string with the remaining days notifying the user of this fact
                string text = string.Format(StringTable.Get(1194996611), this.version, time.Subtract(System.DateTime.Now).Days);
                System.Windows.Forms.MessageBox.Show(text);
                return text;
            }
            else if (num <= 0)
            {
                // oops, expired already! show a message and redirect to our homepage upon confirmation action
                if (System.Windows.Forms.MessageBox.Show(string.Format(StringTable.Get(1194995805), this.version), StringTable.Get(1194995712), System.Windows.Forms.MessageBoxButtons.YesNo) == System.Windows.Forms.DialogResult.Yes)
                {
                    // A Yes answer starts a StringTable target through Process.Start, one for
                    // version 9 and another for every other version. This branch returns empty
                    // whatever the answer.
                    if (this.version == 9)
                    {
                        System.Diagnostics.Process.Start(StringTable.Get(1194995947));
                    }
                    else
                    {
                        System.Diagnostics.Process.Start(StringTable.Get(1194997585));
                    }
                }

                return string.Empty;
            }
        }
        catch
        {
        }

        // Reached only through the catch, because the three branches above cover every day count.
        return string.Empty;
    }

    /* set demoexpirationdate in encrypted form into the registry */

    private bool StoreExpiration(string date)
    {
        try
        {
            using (Microsoft.Win32.RegistryKey registryKey1 =
                Microsoft.Win32.Registry.CurrentUser.CreateSubKey(StringTable.Get(1194996683)))
            {
                // encrypt demoexpirationdate
                if ((string) registryKey1.GetValue(this.valueName) == null)
                {
                    byte[] bKey;
                    switch (this.version)
                    {
                        case 1:
                        {
                            bKey = ASCIIEncoding.ASCII.GetBytes(StringTable.Get(1194995406));
                            break;
                        }
                        case 2:
                        {
                            bKey = ASCIIEncoding.ASCII.GetBytes(StringTable.Get(1194995499));
                            break;
                        }
                        case 3:
                        {
                            bKey = ASCIIEncoding.ASCII.GetBytes(StringTable.Get(1194995600));
                            break;
                        }
                        case 4:
                        {
                            bKey = ASCIIEncoding.ASCII.GetBytes(StringTable.Get(1194994941));
                            break;
                        }
                        case 5:
                        {
                            bKey = ASCIIEncoding.ASCII.GetBytes(StringTable.Get(1194995034));
                            break;
                        }
                        case 6:
                        {
                            bKey = ASCIIEncoding.ASCII.GetBytes(StringTable.Get(1194995143));
                            break;
                        }
                        case 7:
                        {
                            bKey = ASCIIEncoding.ASCII.GetBytes(StringTable.Get(1194994220));
                            break;
                        }
                        case 8:
                        {
                            bKey = ASCIIEncoding.ASCII.GetBytes(StringTable.Get(1194994367));
                            break;
                        }
                        case 9:
                        {
                            bKey = ASCIIEncoding.ASCII.GetBytes(StringTable.Get(1194994506));
                            break;
                        }
                        default:
                        {
                            throw new System.Exception(StringTable.Get(1194995910));
                        }
                    }

                    byte[] bIV = ASCIIEncoding.ASCII.GetBytes(StringTable.Get(1194994655));
                    byte[] toEncryptArray = ASCIIEncoding.ASCII.GetBytes(date);
                    byte[] resArray = new byte[0];
                    System.Security.Cryptography.TripleDES des = System.Security.Cryptography.TripleDES.Create();
                    des.IV = bIV;
                    des.Key = bKey;
                    des.Mode = System.Security.Cryptography.CipherMode.CBC;
                    des.Padding = System.Security.Cryptography.PaddingMode.Zeros;
                    // Zero padding fills the ASCII bytes up to a multiple of 8 with zero bytes,
                    // and the cipher bytes are stored as Base64 text in a string value.
                    resArray = des.CreateEncryptor().TransformFinalBlock(toEncryptArray, 0, toEncryptArray.Length);
                    registryKey1.SetValue(this.valueName, Convert.ToBase64String(resArray), Microsoft.Win32.RegistryValueKind.String);
                    return true;
                }
                else
                    return false;
            }
        }
        catch (System.Exception e)
        {
            // Failures show the exception message and fall through to return false.
            System.Windows.Forms.MessageBox.Show(e.Message);
        }

        return false;
    }

    /* removes demoexpirationdate from registry */

    public void ResetTrial()
    {
        // CreateSubKey creates the key if it is missing. DeleteValue throws when the value does
        // not exist, and the empty catch then makes the reset do nothing.
        try
        {
            using (Microsoft.Win32.RegistryKey registryKey1 =
                Microsoft.Win32.Registry.CurrentUser.CreateSubKey(StringTable.Get(1194996683)))
            {
                // delete demoexpirationdate from registry
                registryKey1.DeleteValue(this.valueName);
            }
        }
        catch
        {
        }
    }
}
