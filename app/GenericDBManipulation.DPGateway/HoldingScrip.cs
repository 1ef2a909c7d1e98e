namespace GenericDBManipulation.DPGateway
{
    /// <summary>One scrip of a DP vendor release request; the property names are the JSON names sent.</summary>
    public class HoldingScrip<T1, T2, T3>
    {
        public T1 ISIN { get; set; }
        public T2 Scripcode { get; set; }
        public T3 quantity { get; set; }

        public HoldingScrip(T1 isin, T2 scripName, T3 quantity)
        {
            ISIN = isin;
            Scripcode = scripName;
            this.quantity = quantity;
        }
    }
}
