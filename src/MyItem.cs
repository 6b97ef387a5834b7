namespace cydevel
{
    /// <summary>
    /// A way of forming the fund (M_SPOSOB_REMONT): its name and its id. The checked list of the
    /// dialog shows it by its name.
    /// </summary>
    public class MyItem
    {
        public string Name { get; private set; }
        public int Value { get; private set; }

        public MyItem(string name, int value)
        {
            Name = name;
            Value = value;
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
