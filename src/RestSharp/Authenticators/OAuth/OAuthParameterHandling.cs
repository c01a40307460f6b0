/*
 * Three serializable enums for OAuth: where parameters are placed, which signature method applies,
 * and whether signatures are escaped.
 */
using System;

namespace RestSharp.Authenticators.OAuth
{
    [Serializable]
    public enum OAuthParameterHandling
    {
        HttpAuthorizationHeader,
        UrlOrPostParameters
    }

    [Serializable]
    public enum OAuthSignatureMethod
    {

        HmacSha1,
        PlainText,
        RsaSha1
    }

    [Serializable]
    public enum OAuthSignatureTreatment
    {
        Escaped,
        Unescaped
    }
}
