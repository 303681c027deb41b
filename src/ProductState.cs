/// <summary>
/// The product this build is; CurrentProduct.ProductIdentifier is its bundle id.
/// </summary>
public class ProductState : State
{
	public class Product
	{
		public string ProductIdentifier;
	}

	public Product CurrentProduct
	{
		get
		{
			Product product = new Product();
			product.ProductIdentifier = ConfigApp.Get<XmlAppSectionEditions>().BundleId;
			return product;
		}
	}
}
