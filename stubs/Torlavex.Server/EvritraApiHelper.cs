// Stand-in for the vendor's web API: it knows the tokens the SDK stand-in issued and answers with
// the vendor account each belongs to.
using System.Collections.Concurrent;
using System.Threading.Tasks;
using Torlavex.EvritraApi.Models;

namespace Torlavex.EvritraApi.Models
{
    public class EvritraApiConfig
    {
        public long AppId { get; set; }
        public long MchId { get; set; }
        public string PrivateKey { get; set; }
    }

    public class EvritraApiGetUserInfoByTokenParams
    {
        public string Token { get; set; }
    }

    public class EvritraApiUserInfo
    {
        public string EvritraId { get; set; }
    }

    public class EvritraApiResult<T>
    {
        public bool IsOk { get; set; }
        public string Message { get; set; }
        public T Data { get; set; }
    }
}

namespace Torlavex.EvritraApi
{
    public static class EvritraApiHelper
    {
        private static readonly ConcurrentDictionary<string, string> s_tokens = new ConcurrentDictionary<string, string>();

        internal static string IssueToken(string evritraId)
        {
            var token = System.Guid.NewGuid().ToString("N");
            s_tokens[token] = evritraId;
            return token;
        }

        internal static void RevokeToken(string token) => s_tokens.TryRemove(token, out _);

        /// <summary>Requests are signed with the private key, so none is answered without it.</summary>
        public static Task<EvritraApiResult<EvritraApiUserInfo>> GetUserInfoByTokenAsync(EvritraApiGetUserInfoByTokenParams p, EvritraApiConfig config)
        {
            var result = new EvritraApiResult<EvritraApiUserInfo>();
            if (string.IsNullOrEmpty(config?.PrivateKey)) result.Message = "request not signed";
            else if (p.Token is null || !s_tokens.TryGetValue(p.Token, out var evritraId)) result.Message = "invalid token";
            else result = new EvritraApiResult<EvritraApiUserInfo> { IsOk = true, Data = new EvritraApiUserInfo { EvritraId = evritraId } };
            return Task.FromResult(result);
        }
    }
}
