/*
 * Builds the side menu of a Xamarin.Forms master-detail page and swaps the detail area when an
 * entry is picked. The constructor puts the signed-in user's name in the menu title and creates
 * seven entries, each tied to a page type. It binds them to the drawer list and opens the detail
 * area on the parking page inside a NavigationPage. The selection handler either ends the session
 * and makes the login page the app's root, or creates the entry's target page as the new detail.
 * Colors, the current user and the session flags are read from or written to static members of
 * App.
 */
using System;
using System.Collections.Generic;
using CalmeTro.TypesClasses;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CalmeTro {
    
    
    /// <summary>
    ///  Master Detail Page in XAML
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MasterDetailMenu : MasterDetailPage {
        
        /// <summary>
        /// Source bound to the drawer list; entries appear in the order they are added.
        /// </summary>
        public List<MasterDetailMenuMenuItem> menuList { get; set; }
        
        public MasterDetailMenu() {
            this.InitializeComponent();
            // Reads App.Usuario, so the user must already be set on App before this page is built.
            this.lblTituloMenu.Text = "ParkApp - " + App.Usuario.Nombre + " " + App.Usuario.Apellido;
            this.BindingContext = new AppColors();
            Color FontIconTextMenu = Color.FromHex("FFFFFF");

            this.menuList = new List<MasterDetailMenuMenuItem>();
            this.navigationDrawerList.BackgroundColor = App.COLOR_MENUBAR;
            this.ContentMain.BackgroundColor = App.COLOR_MENUBAR;

            // Every TargetType must be a Page with a parameterless constructor, since
            // OnMenuItemSelected builds it with Activator.CreateInstance and casts the result to
            // Page.
            var MenuEstacionarse = new MasterDetailMenuMenuItem() { Title = "Estacionarse", Page = "Estacionarse", Icon = "carroParking.png", ColorText = FontIconTextMenu, FontIcon = "\uf09c", TargetType = typeof(BackPages.Estacionarse) };
            var MenuPerfil = new MasterDetailMenuMenuItem() { Title = "Perfil", Page = "Perfil", Icon = "Perfil.png", ColorText = FontIconTextMenu, FontIcon = "\uf007", TargetType = typeof(BackPages.Perfil) };
            var MenuEliminarCuenta = new MasterDetailMenuMenuItem() { Title = "Eliminar Cuenta", Page = "Eliminar Cuenta", Icon = "Perfil.png", ColorText = FontIconTextMenu, FontIcon = "\uf007", TargetType = typeof(BackPages.EliminarCuenta) };
            var MenuFormasPago = new MasterDetailMenuMenuItem() { Title = "Mis Monederos", Page = "Formas de pago", Icon = "FormasPago.png", ColorText = FontIconTextMenu, FontIcon = "\uf09d", TargetType = typeof(BackPages.TarjetaConfig) };
            var MenuInfracciones = new MasterDetailMenuMenuItem() { Title = "Infracciones", Page = "Infracciones", Icon = "Infraccion.png", ColorText = FontIconTextMenu, FontIcon = "\uf02d", TargetType = typeof(BackPages.Infracciones) };
            var MenuVehiculos = new MasterDetailMenuMenuItem() { Title = "Vehículos", Page = "Vehículos", Icon = "Vehiculos.png", ColorText = FontIconTextMenu, FontIcon = "\uf0d1", TargetType = typeof(BackPages.Vehiculos) };
            // The handler never instantiates MainPage for this entry, because it matches this
            // entry's Page text first and returns.
            var MenuLogOut = new MasterDetailMenuMenuItem() { Title = "Cerrar Sesión", Page = "Cerrar Sesión", Icon = "Logout.png", ColorText = FontIconTextMenu, FontIcon = "\uf057", TargetType = typeof(MainPage) };


            // Add order, not creation order, sets the menu: Eliminar Cuenta ends up second to
            // last, just above Cerrar Sesión.
            this.menuList.Add(MenuEstacionarse);
            this.menuList.Add(MenuPerfil);
            this.menuList.Add(MenuFormasPago);
            this.menuList.Add(MenuInfracciones);
            this.menuList.Add(MenuVehiculos);
            this.menuList.Add(MenuEliminarCuenta);
            this.menuList.Add(MenuLogOut);
            navigationDrawerList.ItemsSource = this.menuList;

            // The starting detail is the same page as the first menu entry.
            NavigationPage nav = new NavigationPage(new BackPages.Estacionarse()) { BarBackgroundColor = App.COLOR_APPBAR };
            nav.BackgroundColor = App.COLOR_FONDO_WIDGET;

            base.Detail = nav;
        }

        void OnMenuItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            var item = (MasterDetailMenuMenuItem)e.SelectedItem;
            Type page = item.TargetType; 
            // Logout is detected by the Page string, so changing that text on MenuLogOut would
            // send this entry down the normal path and open MainPage instead.
            if(item.Page == "Cerrar Sesión")
            {
                App.UserLoged = false;
                // Resets both the persisted flag and the in-memory one, so neither still marks the
                // session as kept.
                Application.Current.Properties["KeepSessionActive"] = 0;
                App.KeepSessionActive = false;
                // Replaces the whole app root, not just the detail, so this menu page is dropped.
                Application.Current.MainPage = new Login();
                return;
            }
            // A new page instance and a new navigation stack are made on each selection, so the
            // previous detail's stack is discarded.
            NavigationPage nav = new NavigationPage((Page)Activator.CreateInstance(page)) { BarBackgroundColor = App.COLOR_APPBAR };
            nav.BackgroundColor = App.COLOR_FONDO_WIDGET;
            base.Detail = nav;
            // Closes the drawer so the new detail is visible.
            IsPresented = false;
        }
    }
}
