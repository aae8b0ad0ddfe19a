namespace Firebase.Analytics
{
    /// <summary>
    /// Holds a key with either a string or a numeric value; ToString gives key=value.
    /// </summary>
    public class Parameter
    {
        private string key;
        private double value;
        private string value1;

        public Parameter(string key, string value1)
        {
            this.key = key;
            this.value1 = value1;
        }

        public Parameter(string key, double value)
        {
            this.key = key;
            this.value = value;
        }

        public override string ToString()
        {
            return key + "=" + (value1 ?? value.ToString(System.Globalization.CultureInfo.InvariantCulture));
        }
    }
}
