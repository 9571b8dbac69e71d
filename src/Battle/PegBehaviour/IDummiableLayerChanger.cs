namespace Battle.PegBehaviour
{
    /// <summary>
    /// A peg that switches its layer on its own (a flickering peg). The aim preview copies the
    /// original's layer to the dummy copy on every simulated step.
    /// </summary>
    public interface IDummiableLayerChanger
    {
        string GetId();
        void SetDummyStatus(bool status);
        int GetLayer();
        void SetLayer(int layer);
    }
}
