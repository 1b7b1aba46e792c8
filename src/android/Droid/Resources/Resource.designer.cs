#pragma warning disable 1591

namespace CalmeTro.Droid {
	
	
	/// <summary>
	/// Recurso de apoio que contém ponteiro para todos os recursos do projeto
	/// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Android.Build.Tasks", "13.2.2.120")]
	public partial class Resource {
		static Resource() {
			global::Android.Runtime.ResourceIdManager.UpdateIdValues();
		}
	}
}
#pragma warning restore 1591
