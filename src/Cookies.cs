/*
 * Keeps one session cookie value under the key "Cookie" and fills it from the SET-COOKIE header of
 * a web response. cookieParser clears the old value, splits the header on ';' and checks the first
 * non-empty segment. If that segment begins with "connect.sid" in any letter case, it stores the
 * text after the first '=' plus a trailing ';' and returns true. Any other result reports an error
 * and returns false.
 */
using System.Collections.Generic;
using UnityEngine.Networking;
using UnityEngine;

public class Cookies : MonoBehaviour {
    private Dictionary<string, string> session_ident = new Dictionary<string, string>();

    /// <summary>
    /// Must run before SetSessionCookie when a value is already stored, because Dictionary.Add
    /// throws if the key already exists.
    /// </summary>
    public void ClearSessionCookie() {
        session_ident.Clear();
    }

    public void SetSessionCookie(string s) {
        session_ident.Add("Cookie", s);
    }
    
    /// <summary>
    /// Throws KeyNotFoundException when no cookie is stored, so check SessionCookieIsSet first.
    /// </summary>
    public string GetSessionCookie() {
        return session_ident["Cookie"];
    }

    /**
     * Check if cookie is set
     * @return [bool]
     */
    public bool SessionCookieIsSet => session_ident.ContainsKey("Cookie") && session_ident["Cookie"] != null;

    /**
     * cookieの情報をheaderのsetcookieから取得する
     */
    public bool cookieParser(UnityWebRequest www) {
        try {
            ClearSessionCookie();

            if (www.GetResponseHeaders().ContainsKey("SET-COOKIE")) {
                string[] cookieList = www.GetResponseHeader("SET-COOKIE").Split(';');

                foreach (var setCookie in cookieList) {
                    if (!string.IsNullOrEmpty(setCookie)) {
                        // Example: the segment "connect.sid=abc" splits on '=' to give "abc",
                        // which is stored as "abc;".
                        if (setCookie.Length >= 11 && setCookie.Substring(0, 11).ToLower().Equals("connect.sid")) {
                            string[] tmp = setCookie.Split('=');
                            SetSessionCookie(tmp[1] + ";");
                            SentryManager.AddClassName(name).AddMethodName("cookieParser").AddMessage("Success").AddBreadcrumb();
                            return true;
                        }
                        // 想定外のcookieが発行されているのでerrorとして返す
                        SentryManager.sendError($"[Cookies][cookieParser] not correct cookies",
                            $"cookies :{setCookie}");
                        // Both branches return, so only the first non-empty segment is ever looked
                        // at.
                        return false;
                    }
                }

                return false;
            }

            SentryManager.sendError($"[Cookies][cookieParser] header not has {{SET-COOKIE}}",
                null);
            return false;
        }
        catch (UnityException e) {
            SentryManager.sendError($"[Cookies][cookieParser] Exception",
                $"Exception:{e}");
            return false;
        }
    }
}
