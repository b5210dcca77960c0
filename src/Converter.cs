public class Converter
{
    // The edit format of a date field: day, month and year split by '-'.
    public string GetDateFormat(string type)
    {
        return type == "Date" ? "dd-MM-yyyy" : null;
    }
}
