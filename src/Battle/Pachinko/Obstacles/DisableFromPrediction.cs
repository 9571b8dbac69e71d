using UnityEngine;

namespace Battle.Pachinko.Obstacles
{
    /// <summary>
    /// Marks a part of the board that the aim preview leaves out: the prediction manager removes
    /// every object carrying this from its copy of the board.
    /// </summary>
    public class DisableFromPrediction : MonoBehaviour
    {
    }
}
