// Stand-in for the Android billing SDK's store item: a product's price as the store shows it.
public class AndroidIABItem
{
	public string price;
}
