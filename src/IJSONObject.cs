/// <summary>
/// A type that produces a JSON string of itself through ToJson.
/// </summary>
public interface IJSONObject 
{
    string ToJson();
}
