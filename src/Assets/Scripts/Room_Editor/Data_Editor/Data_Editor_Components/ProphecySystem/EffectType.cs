/*
 * Names the screen effects that can be chosen; Nothing, value 0, is the default.
 */
namespace ProphecySystem {
    public enum EffectType {
        Nothing,
        Glitch,
        Vignette,
        FadeToWhite
    }
}
