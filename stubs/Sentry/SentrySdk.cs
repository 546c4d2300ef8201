// Stand-in for the Sentry SDK's SentrySdk (the base class of SentryManager): prints each breadcrumb
// and event to standard output and, once a DSN is set, posts each one as JSON to the DSN URL (the
// stub server's log collector) on a background task.
using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using UnityEngine;

public class SentrySdk : MonoBehaviour
{
    private static readonly HttpClient http = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
    private static volatile string dsn;
    private static readonly object gate = new object();
    private static Task lastPost = Task.CompletedTask;

    public static void setDsn(string uri)
    {
        dsn = string.IsNullOrEmpty(uri) ? null : uri;
        Debug.Log("[Sentry] DSN: " + (dsn ?? "(none)"));
    }

    public static void CaptureEvent(Sentry.SentryEvent e)
    {
        Debug.Log("[Sentry] event (" + e.level + "): " + e.message + (e.logger != null ? " | " + e.logger : ""));
        Post(new
        {
            type = "event",
            message = e.message,
            level = e.level,
            logger = e.logger,
            timestamp = DateTime.UtcNow.ToString("o")
        });
    }

    public static void AddBreadcrumb(string message)
    {
        Debug.Log("[Sentry] breadcrumb: " + message);
        Post(new
        {
            type = "breadcrumb",
            message,
            timestamp = DateTime.UtcNow.ToString("o")
        });
    }

    private static void Post(object payload)
    {
        string url = dsn;
        if (url == null)
        {
            return;
        }
        string json = JsonConvert.SerializeObject(payload);
        // Posts are chained so the collector receives them in the order they were made.
        lock (gate)
        {
            lastPost = lastPost.ContinueWith(_ => Send(url, json), TaskScheduler.Default).Unwrap();
        }
    }

    private static async Task Send(string url, string json)
    {
        try
        {
            using (var content = new StringContent(json, Encoding.UTF8, "application/json"))
            using (var response = await http.PostAsync(url, content))
            {
                if (!response.IsSuccessStatusCode)
                {
                    Debug.Log("[Sentry] post to " + url + " answered " + (int) response.StatusCode);
                }
            }
        }
        catch (Exception ex)
        {
            Debug.Log("[Sentry] post to " + url + " failed: " + ex.Message);
        }
    }
}
