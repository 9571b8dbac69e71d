// Stand-in for DOTween (DG.Tweening): the ease, loop and rotate-mode choices that the game's tweens name.
namespace DG.Tweening
{
    /// <summary>Easing curves; the game's tweens name these. Tweens without SetEase use OutQuad.</summary>
    public enum Ease
    {
        Linear,
        InOutSine,
        OutSine,
        OutQuad,
        OutCubic,
        InCubic,
        InQuint,
        OutQuint,
        InBack,
        OutElastic
    }

    /// <summary>How a looping tween repeats: from the start, back and forth, or on from where the last loop ended.</summary>
    public enum LoopType
    {
        Restart,
        Yoyo,
        Incremental
    }

    /// <summary>Fast takes the shortest way to the end angles; FastBeyond360 turns through the full difference.</summary>
    public enum RotateMode
    {
        Fast,
        FastBeyond360
    }

    public delegate void TweenCallback();
}
