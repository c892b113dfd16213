namespace CommonModule
{
    // EventsModel raises these when its low-power or reset event lights or clears.
    public static class SetLPClass
    {
        public static void SetLP() => ICModel.CurrentIC.LowPower = true;
    }

    public static class ClearLPClass
    {
        public static void ClearLP() => ICModel.CurrentIC.LowPower = false;
    }

    public static class SetResetClass
    {
        public static void SetReset() => ICModel.CurrentIC.Reset = true;
    }

    public static class ClearResetClass
    {
        public static void ClearReset() => ICModel.CurrentIC.Reset = false;
    }
}
