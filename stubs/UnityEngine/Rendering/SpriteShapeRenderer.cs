// Stand-in for the engine's 2D sprite shape renderer (UnityEngine.U2D.SpriteShapeRenderer): a
// renderer that the aim preview switches off; nothing is drawn.
using System;

namespace UnityEngine.U2D
{
    public partial class SpriteShapeRenderer : Renderer
    {
    }
}
