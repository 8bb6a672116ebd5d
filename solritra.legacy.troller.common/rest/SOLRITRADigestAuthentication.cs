/*
 * Supplies RestSharp requests with a NetworkCredential for the user given at construction, cached
 * per scheme, host and port under the "Digest" scheme. Authenticate reduces each request's URI to
 * its authority, looks it up in the cache and adds the credential on a miss, so later requests to
 * the same authority reuse the cached entry.
 */
using RestSharp;
using RestSharp.Authenticators;
using System;
using System.Net;

namespace solritra.legacy.troller.common.rest
{
        public class SOLRITRADigestAuthentication : IAuthenticator
        {
                /// <summary>
                /// One cache an instance, so each authenticator sends its own user's credentials.
                /// </summary>
                private CredentialCache credentialCache = new CredentialCache();
                private string _user;
                private string _password;
                
                public SOLRITRADigestAuthentication(string username, string password, bool clearCache = false)
                {
                        _user = username;
                        _password = password;

                        // Starts this instance with an empty cache.
                        if(clearCache)
                        {
                                credentialCache = new CredentialCache();
                        }
                }

                public void Authenticate(IRestClient client, IRestRequest request)
                {
                        var uri = client.BuildUri(request);
                        var authority = new Uri(uri.GetLeftPart(UriPartial.Authority));

                        // A miss returns null, which triggers creating and caching the credential
                        // below.
                        NetworkCredential userCredentials = credentialCache.GetCredential(authority, "Digest");
                        if(userCredentials == null)
                        {
                                userCredentials = new NetworkCredential(_user, _password);
                                try
                                {
                                        credentialCache.Add(authority, "Digest", userCredentials);
                                }
                                catch(ArgumentException)
                                {
                                        //swallow this.  The user is already in the cache.
                                }
                        }

                        // The request carries the cached credential when one exists, otherwise the
                        // one just created.
                        request.Credentials = userCredentials;
                }
        }
}
