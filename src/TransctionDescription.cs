public class TransctionDescription
{
}
