/*
 * Exchanges Utopia token credentials and a role ID for a token: the access token is posted as an
 * AuthAccount, the returned user's account ID is copied into the credentials, and the token is
 * built from them.
 */
using System;
using jalriZa.API.Utopia.Controllers;
using jalriZa.API.Utopia.DataClasses;
using jalriZa.API.APIUtils;

namespace jalriZa.API.Utopia.Logic
{
    public class AuthenticationLogic
    {
        public static string Authenticate(UtopiaTokenCredentials utCreds, int loginID)
        {
            AuthAccount account = new AuthAccount()
            {
                RoleID = loginID,
                AccessToken = new Guid(utCreds.AccessToken)
            };
            AuthUser user = AuthenticationController.Post(account, utCreds.AccessToken);
            utCreds.AccountID = user.AccountID;
            return AuthTokenUtils.CreateFromUtopiaCredentials(utCreds);
        }
    }
}
