/// <summary>
/// Easing functions: each maps the elapsed fraction 0..1 to the moved fraction 0..1.
/// </summary>
public static class TweenFunction
{
    public enum Type
    {
        Linear,
        EaseIn,
        EaseOut,
        EaseInOut,
    }

    public static System.Func<float, float> GetFunction(Type type)
    {
        switch (type)
        {
            case Type.EaseIn:
                return t => t * t;
            case Type.EaseOut:
                return t => t * (2.0f - t);
            case Type.EaseInOut:
                return t => (t < 0.5f) ? 2.0f * t * t : -1.0f + (4.0f - 2.0f * t) * t;
            default:
                return t => t;
        }
    }
}
