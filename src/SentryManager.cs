/*
 * Wraps the Sentry SDK to send error and info events and to build breadcrumbs through a chained
 * builder. The message text and both flags are static, so every caller shares one message:
 * AddClassName clears it and starts over, the other Add methods append, and AddBreadcrumb sends
 * only when a class and a method were both added, then clears. Each chain returns the instance
 * saved in Awake, so a SentryManager must be awake before any chain starts.
 */
using System.Text;
using UnityEngine;

public class SentryManager : SentrySdk {
    private static string msg;
    private static SentryManager sm;
    private static bool classNameFlag, methodNameFlag;

    private void Awake() {
        sm = this;
    }

    void Start() {
        msg = "";
    }

    public static void initSentry(string uri) {
        setDsn(uri);
    }
    
    public static void sendError(string message, string logger = null) {
        CaptureEvent(new Sentry.SentryEvent(message) {
            level = "error",
            logger = logger
        });
    }

    public static void sendMessage(string message, string logger = null) {
        CaptureEvent(new Sentry.SentryEvent(message) {
            level = "info", 
            logger = logger
        });
    }

    public static SentryManager AddClassName(string className) {
        clear();
        // Each label is wrapped in brackets and the message follows after a space, for example
        // [VideoPlayerStore][Play] Video Play.
        msg = StrBuilderWithSquareBracket(msg, className);
        classNameFlag = true;
        return sm;
    }

    public SentryManager AddMethodName(string methodName) {
        msg = StrBuilderWithSquareBracket(msg, methodName);
        methodNameFlag = true;
        return sm;
    }
    
    public SentryManager AddCategory(string category) {
        msg = StrBuilderWithSquareBracket(msg, category);
        return sm;
    }

    public SentryManager AddMessage(string message) {
        msg = StrBuilder(msg, message);
        return sm;
    }
    
    public void AddBreadcrumb() {
        // Without both flags nothing is sent and only a log line is written; the text is cleared
        // in either case.
        if (classNameFlag && methodNameFlag) {
            SentrySdk.AddBreadcrumb(msg);
        } else {
            Debug.Log("Class name and method name is Required");
        }

        clear();
    }

    private static void clear() {
        msg = "";
        classNameFlag = false;
        methodNameFlag = false;
    }

    private static string StrBuilderWithSquareBracket(string existingStr, string strToAdd) {
        var sb = new StringBuilder(existingStr);
        sb.Append("[" + strToAdd + "]");
        return sb.ToString();
    }

    private static string StrBuilder(string existingStr, string strToAdd) {
        var sb = new StringBuilder(existingStr);
        sb.Append(" " + strToAdd);
        return sb.ToString();
    }
}
