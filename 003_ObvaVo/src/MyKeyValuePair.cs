namespace ObvaVo
{
    /// <summary>
    /// This class is used to allow bindings to list of nested data since 
    /// the binding is unable to handle nested collections.  The outer
    /// collection type and the inner value are the types of the key and
    /// value for an instance of this class.  The instance of this class
    /// is generally wrap a collection such as ObservableCollection.
    /// </summary>
    /// <typeparam name="TypeKey"></typeparam>
    /// <typeparam name="TypeValue"></typeparam>
    public class MyKeyValuePair<TypeKey, TypeValue>
    {
        public TypeKey Key { get; set; }
        public TypeValue Value { get; set; }
        public MyKeyValuePair(TypeKey key, TypeValue value)
        {
            Key = key;
            Value = value;
        }
    }
}
