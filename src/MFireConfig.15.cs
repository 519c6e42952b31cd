namespace MELVANIA
{
    using System;

    /// <summary>
    /// The legacy text input format
    /// </summary>
    public partial class MFireConfig
    {
        internal void LoadValuesFromTextFile(string text)
        {
            throw new NotImplementedException();
        }
    }
}
