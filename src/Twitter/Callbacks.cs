// Stand-in for the Twitter plugin's sign-in callback types: they carry the plugin's responses kept in src/Twitter,
// so they are declared beside them; the plugin's API is the stand-in in stubs/Twitter (not the plugin's code).
namespace Twitter
{
    public delegate void RequestTokenCallback(bool success, RequestTokenResponse response);
    public delegate void AccessTokenCallback(bool success, AccessTokenResponse response);
}
