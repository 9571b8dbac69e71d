namespace Battle.PegBehaviour
{
    /// <summary>
    /// A peg whose type the aim preview reads from the original before each prediction. Ids are
    /// generated on the originals before the board is copied, so each copy carries its original's.
    /// </summary>
    public interface IDummiablePegTypeChanger
    {
        void GenerateId();
        string GetId();
        void SetDummyStatus(bool status);
        Peg.PegType GetPegType();
        void SetPegType(Peg.PegType pegType);
    }
}
