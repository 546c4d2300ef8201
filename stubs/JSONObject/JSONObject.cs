// Stand-in for the JSONObject asset: parses JSON text (Newtonsoft.Json underneath); the indexer
// gives a member of an object (null when missing) and ToString gives compact JSON (strings keep
// their quotes, numbers have none).
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public class JSONObject
{
    private readonly JToken token;

    public JSONObject(string json)
    {
        token = JToken.Parse(json);
    }

    private JSONObject(JToken token)
    {
        this.token = token;
    }

    public JSONObject this[string key]
    {
        get
        {
            var member = (token as JObject)?[key];
            return member == null ? null : new JSONObject(member);
        }
    }

    public override string ToString() => token.ToString(Formatting.None);
}
