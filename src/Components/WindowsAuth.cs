/*
 * Checks Windows credentials. MakeSecureString copies a password into a SecureString.
 * ValidateUsernameAndPassword checks a user name and that password against the domain if InDomain
 * reports the computer is joined to one, and otherwise against local machine accounts.
 */
using System;
using System.Windows;
using System.Windows.Interop;
using GALVOTIX.Authenticator;

namespace GALVOTIX.Authenticator.Components
{
    public class WindowsAuth
    {
        public static System.Security.SecureString MakeSecureString(String strPassword)
        {
            System.Security.SecureString secureStr = new System.Security.SecureString();
            // An empty password gives an empty SecureString.
            if (strPassword.Length > 0)
            {
                foreach (var c in strPassword.ToCharArray())
                    secureStr.AppendChar(c);
            }
            return secureStr;
        }

        public static bool ValidateUsernameAndPassword(string userName, System.Security.SecureString securePassword)
        {
            // Validate the username and password
            bool isValid = false;
            System.DirectoryServices.AccountManagement.ContextType ctxType = System.DirectoryServices.AccountManagement.ContextType.Machine;

            if (InDomain())
            {
                ctxType = System.DirectoryServices.AccountManagement.ContextType.Domain;
            }

            try
            {
                using (System.DirectoryServices.AccountManagement.PrincipalContext principalContext = new System.DirectoryServices.AccountManagement.PrincipalContext(ctxType))
                {
                    // NetworkCredential turns the SecureString back into a plain string because
                    // ValidateCredentials takes the password as a string. A
                    // PrincipalOperationException gives false, and any other exception reaches the
                    // caller.
                    isValid = principalContext.ValidateCredentials(userName, new System.Net.NetworkCredential(string.Empty, securePassword).Password);
                }
            }
            catch (System.DirectoryServices.AccountManagement.PrincipalOperationException)
            {
                isValid = false;
            }

            return isValid;
        }

        public static bool InDomain()
        {
            bool inDomain = true;

            try
            {
                // Only ActiveDirectoryObjectNotFoundException is taken to mean the computer is not
                // joined to a domain. Any other exception from this call passes to the caller.
                System.DirectoryServices.ActiveDirectory.Domain.GetComputerDomain();
            }
            catch (System.DirectoryServices.ActiveDirectory.ActiveDirectoryObjectNotFoundException)
            {
                inDomain = false;
            }

            return inDomain;
        }
    }
}
