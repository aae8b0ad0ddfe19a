namespace Firebase.Analytics
{
    /// <summary>
    /// Holds a key with either a string or a numeric value; ToString gives key=value.
    /// </summary>
    public class Parameter
    {
        private string key;
        private double value;
        private string stringValue;

        public Parameter(string key, string stringValue)
        {
            this.key = key;
            this.stringValue = stringValue;
        }

        public Parameter(string key, double value)
        {
            this.key = key;
            this.value = value;
        }

        public override string ToString()
        {
            return key + "=" + (stringValue ?? value.ToString(System.Globalization.CultureInfo.InvariantCulture));
        }
    }
}
