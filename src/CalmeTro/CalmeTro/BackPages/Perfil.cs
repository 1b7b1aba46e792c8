/*
 * Lets the signed-in user edit their first name, surnames and password, and sends the result to
 * the server. The constructor fills the controls from App.Usuario. Three toggle handlers open or
 * cancel each editable section, set the matching Modifica flag, and keep the save button visible
 * while any flag is set. GuardarCambios checks the current password with CheckPass, then the
 * edited fields with ValidarFields, and sends one JSON body through APIConnection. After a
 * response with a non-empty list it copies the new values into App.Usuario and leaves the page.
 * The per-field validators run on Unfocused and Completed and only show alerts; saving is gated by
 * CheckPass and ValidarFields alone.
 */
using Newtonsoft.Json;
using CalmeTro.Connections;
using CalmeTro.ResponseHandlers;
using System;
using System.Collections.Generic;
using System.Net.Http;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CalmeTro.BackPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Perfil : ContentPage
    {
        /// <summary>
        /// Edit-state flags, set by the toggle handlers. GuardarCambios and ValidarFields read them
        /// to decide whether to save and which fields to check.
        /// </summary>
        bool ModificaNombre;
        bool ModificaApellidos;
        bool ModificaPassword;
        /// <summary>
        /// Set to true only after a successful save.
        /// </summary>
        bool DataSaved;
        /// <summary>
        /// Relative path, appended to App.URL when the connection is created.
        /// </summary>
        string EndPointUpdateUser="UsuarioFinal/api/Users/updateUser";
        /// <summary>
        /// InitializeComponent must run first because it creates txtNombre and the other controls.
        /// AppColors supplies the color properties that every binding resolves against.
        /// </summary>
        public Perfil()
        {
            this.InitializeComponent();
            this.BindingContext = new TypesClasses.AppColors();
            txtNombre.Text = App.Usuario.Nombre;
            txtApellidos.Text = App.Usuario.Apellido;
            txtEmail.Text = App.Usuario.Correo;
        }
        
        async void GuardarCambios(object Sender, EventArgs Args)
        {
            // With no section open, the click does nothing.
            if (ModificaNombre || ModificaApellidos || ModificaPassword)
            {
                // Because of short-circuit evaluation, ValidarFields runs only after the current
                // password matches, so the user sees at most one alert per click.
                if (CheckPass()&&ValidarFields())
                {
                    ProcessingIndicator.IsVisible = true;
                    btnGuardarCambios.IsEnabled = false;
                    // The new password is sent while a change is open; otherwise the current one
                    // is sent, so the body always carries a password.
                    string PassToSend;
                    if (ModificaPassword) 
                    {
                        PassToSend = txtNewPassword.Text;
                    }
                    else
                    {
                        PassToSend = txtPassword.Text;
                    }
                    // Produces {"_idUser":…,"userEditForm":{Nombre,Apellido,Correo,Password}}.
                    // Unchanged fields still hold the stored values, because cancelling an edit
                    // restores them from App.Usuario.
                    var content = new StringContent(JsonConvert.SerializeObject(new
                    {
                        _idUser = App.Usuario.Id_usuariof,
                        userEditForm = new
                        {
                            Nombre = txtNombre.Text,
                            Apellido = txtApellidos.Text,
                            Correo = txtEmail.Text,
                            Password = PassToSend
                        }
                    }));
                    APIConnection Connection = new APIConnection(App.URL + EndPointUpdateUser);
                    // Once the call has been awaited, the connection's Error flag decides between
                    // reading Response and reading ErrorMessage.
                    await Connection.GetData(content);
                    if (!Connection.Error)
                    {
                        // Any exception during deserialization or parsing lands in the catch
                        // block, which shows its message and re-enables the button.
                        try
                        {
                            ResponseHandler ProvResponse = JsonConvert.DeserializeObject<ResponseHandler>(Connection.Response);
                            if (string.IsNullOrEmpty(ProvResponse.Error))
                            {
                                List<CommonResponse> ProvList = ProvResponse.ParseJSONToCommonResponse(ProvResponse.ResponseBody, this);
                                // Only the first item's Mensaje is shown. An empty list counts as
                                // a failure.
                                if (ProvList.Count > 0)
                                {
                                    ProcessingIndicator.IsVisible = false;
                                    btnGuardarCambios.IsEnabled = true;
                                    // The alert is awaited, so App.Usuario changes and the page
                                    // closes only after the user dismisses it.
                                    await DisplayAlert("Información", ProvList[0].Mensaje, "Aceptar");
                                    DataSaved = true;
                                    App.Usuario.Nombre = txtNombre.Text;
                                    App.Usuario.Apellido = txtApellidos.Text;
                                    // The stored password becomes whatever was sent. Later
                                    // CheckPass calls compare against it, so after a change the
                                    // new password is required. Correo is not copied because its
                                    // field cannot be edited.
                                    App.Usuario.Password = PassToSend;
                                    await Navigation.PopAsync();
                                }
                                else
                                {
                                    // Each failure branch hides the overlay and re-enables the
                                    // button so the user can retry.
                                    ProcessingIndicator.IsVisible = false;
                                    btnGuardarCambios.IsEnabled = true;
                                    await DisplayAlert("Error", "Ha ocurrido un error inesperado, intentelo de nuevo.", "Aceptar");
                                }
                            }
                            else
                            {
                                ProcessingIndicator.IsVisible = false;
                                btnGuardarCambios.IsEnabled = true;
                                await DisplayAlert("Error", "Ocurrió un problema al actualizar los datos " + ProvResponse.Error, "Aceptar");
                            }
                        }
                        catch (Exception Ex)
                        {
                            ProcessingIndicator.IsVisible = false;
                            btnGuardarCambios.IsEnabled = true;
                            await DisplayAlert("Error", "Ocurrió un problema al actualizar los datos, intentelo nuevamente... "+Ex.Message, "Aceptar");
                        }
                    }
                    else
                    {
                        ProcessingIndicator.IsVisible = false;
                        btnGuardarCambios.IsEnabled = true;
                        await DisplayAlert("Error", "Ha ocurrido un problema: " + Connection.ErrorMessage, "Aceptar");
                    }
                }
            }
        }
        /// <summary>
        /// Called by both the pencil button and the text button. The field's IsEnabled state tells
        /// whether an edit is open.
        /// </summary>
        void CambiarNombre(object Sender, EventArgs Args)
        {
            if (txtNombre.IsEnabled)
            {
                txtNombre.Unfocus();
                // Cancelling discards the typed text by restoring the stored name.
                txtNombre.Text = App.Usuario.Nombre;
                txtNombre.IsEnabled = false;
                btnCambiarNombreImage.IsVisible = true;
                btnCambiarNombre.IsVisible = false;
                btnCambiarNombre.Text = "Cambiar Nombre";
                ModificaNombre = false;
                // Save visibility is recomputed from the other flags. For example, cancelling the
                // name while a password change is open keeps the save button shown.
                if (ModificaPassword || ModificaNombre || ModificaApellidos)
                {
                    btnGuardarCambios.IsVisible = true;
                }
                else
                {
                    btnGuardarCambios.IsVisible = false;
                }
            }
            else
            {
                txtNombre.IsEnabled = true;
                txtNombre.Focus();
                btnCambiarNombre.Text = "Cancelar";
                btnCambiarNombre.IsVisible = true;
                btnCambiarNombreImage.IsVisible = false;
                ModificaNombre = true;
                btnGuardarCambios.IsVisible = true;
            }
        }
        /// <summary>
        /// Same toggle as CambiarNombre, applied to the surnames field and its flag.
        /// </summary>
        void CambiarApellidos(object Sender, EventArgs Args)
        {
            if (txtApellidos.IsEnabled)
            {
                txtApellidos.Unfocus();
                txtApellidos.Text = App.Usuario.Apellido;
                txtApellidos.IsEnabled = false;
                btnCambiarApellidos.Text = "Cambiar Nombre";
                btnCambiarApellidos.IsVisible = false;
                btnCambiarApellidosImage.IsVisible = true;
                ModificaApellidos = false;
                if (ModificaPassword || ModificaNombre || ModificaApellidos)
                {
                    btnGuardarCambios.IsVisible = true;
                }
                else
                {
                    btnGuardarCambios.IsVisible = false;
                }
            }
            else
            {
                txtApellidos.IsEnabled = true;
                txtApellidos.Focus();
                btnCambiarApellidos.Text = "Cancelar";
                btnCambiarApellidos.IsVisible = true;
                btnCambiarApellidosImage.IsVisible = false;
                ModificaApellidos = true;
                btnGuardarCambios.IsVisible = true;
            }
        }
        /// <summary>
        /// Open or closed is judged by both password layouts being visible.
        /// </summary>
        void BtnCambiarPasswordCliked(object Sender, EventArgs Args)
        {
            if (LayoutNewPass.IsVisible && LayoutConfirmNewPass.IsVisible)
            {
                // Clearing the texts on cancel keeps an abandoned new password from being
                // validated or sent later. Disabling the fields also makes ValidarNewPassword and
                // ValidarConfirmNewPassword skip them.
                txtNewPassword.Text = string.Empty;
                txtNewPassword.IsEnabled = false;
                txtConfirmNewPassword.Text = string.Empty;
                txtConfirmNewPassword.IsEnabled = false;
                LayoutNewPass.IsVisible = false;
                LayoutConfirmNewPass.IsVisible = false;
                btnCambiarPassword.Text = "Cambiar Contraseña";
                ModificaPassword = false;
                if (ModificaPassword || ModificaNombre || ModificaApellidos)
                {
                    btnGuardarCambios.IsVisible = true;
                }
                else
                {
                    btnGuardarCambios.IsVisible = false;
                }
            }
            else
            {
                txtNewPassword.IsEnabled = true;
                txtConfirmNewPassword.IsEnabled = true;
                LayoutNewPass.IsVisible = true;
                LayoutConfirmNewPass.IsVisible = true;
                btnCambiarPassword.Text = "Cancelar Cambiar Contraseña";
                ModificaPassword = true;
                btnGuardarCambios.IsVisible = true;
            }
        }
        /// <summary>
        /// The alert is started without awaiting it, so focus returns to the field at once.
        /// </summary>
        void ValidarNombre(object Sender, EventArgs Args)
        {
            if (string.IsNullOrEmpty(txtNombre.Text) || string.IsNullOrWhiteSpace(txtNombre.Text))
            {
                DisplayAlert("Error", "Ingrese El Nombre", "Aceptar");
                txtNombre.Focus();
            }
        }
        void ValidarApellidos(object Sender, EventArgs Args)
        {
            if (string.IsNullOrEmpty(txtApellidos.Text) || string.IsNullOrWhiteSpace(txtApellidos.Text))
            {
                DisplayAlert("Error", "Ingrese Apellidos", "Aceptar");
                txtApellidos.Focus();
            }
        }
        void ValidarNewPassword(object Sender,EventArgs Args)
        {
            // Checks run only while a password change is open.
            if (txtNewPassword.IsEnabled)
            {
                if (string.IsNullOrEmpty(txtNewPassword.Text) || string.IsNullOrWhiteSpace(txtNewPassword.Text))
                {
                    DisplayAlert("Error", "Para cambiar su Contraseña indique una nueva", "Aceptar");
                }
            }
        }
        void ValidarConfirmNewPassword(object Sender, EventArgs Args)
        {
            if (txtNewPassword.IsEnabled&&txtConfirmNewPassword.IsEnabled) 
            {
                // An empty confirmation is ignored here; ValidarFields reports it when saving.
                if (!string.IsNullOrEmpty(txtConfirmNewPassword.Text))
                {
                    if (!string.IsNullOrEmpty(txtNewPassword.Text) && !string.IsNullOrWhiteSpace(txtNewPassword.Text))
                    {
                        // The comparison is ordinal and case-sensitive: "Clave1" and "clave1" do
                        // not match.
                        if (!txtNewPassword.Text.Equals(txtConfirmNewPassword.Text))
                        {
                            DisplayAlert("Error", "Las nuevas contraseñas no coinciden", "Aceptar");
                        }
                    }
                    else
                    {
                        // The confirmation is cleared when the new password is blank, so the user
                        // has to type both again in order.
                        DisplayAlert("Error", "Ingrese una nueva Contraseña", "Aceptar");
                        txtConfirmNewPassword.Text = string.Empty;
                        txtNewPassword.Focus();
                    }
                }
            }
        }
        /// <summary>
        /// A blank field is ignored here, so leaving it empty raises no alert until save.
        /// CheckPass's result is discarded; only its alert matters.
        /// </summary>
        void ValidarPasswordActual(object Sender,EventArgs Args)
        {
            if (!string.IsNullOrEmpty(txtPassword.Text) && !string.IsNullOrWhiteSpace(txtPassword.Text))
            {
                CheckPass();
            }
        }
        /// <summary>
        /// Compares the typed text with the password held in App.Usuario and returns true only on
        /// an exact ordinal match. For example, with "abc" stored, "abc" passes and "Abc" gets an
        /// alert and false. If the stored password is empty, the restart message is shown and the
        /// result is false.
        /// </summary>
        bool CheckPass()
        {
            if (!string.IsNullOrEmpty(txtPassword.Text) && !string.IsNullOrWhiteSpace(txtPassword.Text))
            {
                if (!string.IsNullOrEmpty(App.Usuario.Password))
                {
                    if (string.Equals(txtPassword.Text, App.Usuario.Password))
                    {
                        return true;
                    }
                    else
                    {
                        DisplayAlert("Error", "Su contraseña es incorrecta, escriba su contraseña para guardar los cambios", "Aceptar");
                    }
                }
                else
                {
                    DisplayAlert("Ops", "De momento no se puede actualizar su información, por favor reinicie la aplicación, si el problema continúa, favor de reportarlo.", "Aceptar");
                }
            }
            else
            {
                DisplayAlert("Error", "Ingrese su contraseña para guardar los cambios", "Aceptar");
            }
            return false;
        }
        /// <summary>
        /// Checks run in order: name, surnames, new password, confirmation, then the match. The
        /// first failure shows one alert, moves focus where it does, and returns false. Sections
        /// whose flag is off are skipped.
        /// </summary>
        bool ValidarFields()
        {
            if (ModificaNombre)
            {
                if (string.IsNullOrEmpty(txtNombre.Text) || string.IsNullOrWhiteSpace(txtNombre.Text))
                {
                    DisplayAlert("Error", "Para cambiar el Nombre, ingrese un Nombre", "Aceptar");
                    return false;
                }
            }
            if (ModificaApellidos)
            {
                if (string.IsNullOrEmpty(txtApellidos.Text) || string.IsNullOrWhiteSpace(txtApellidos.Text))
                {
                    DisplayAlert("Error", "Para cambiar los Apellidos ingrese uno válido", "Aceptar");
                    txtApellidos.Focus();
                    return false;
                }
            }
            if (ModificaPassword)
            {
                if (string.IsNullOrEmpty(txtNewPassword.Text) || string.IsNullOrWhiteSpace(txtNewPassword.Text))
                {
                    DisplayAlert("Error", "Para cambiar su Contraseña indique una nueva", "Aceptar");
                    txtNewPassword.Focus();
                    return false;
                }
                if (string.IsNullOrEmpty(txtConfirmNewPassword.Text) || string.IsNullOrWhiteSpace(txtConfirmNewPassword.Text))
                {
                    DisplayAlert("Error", "Confirme su nueva Contraseña", "Aceptar");
                    txtConfirmNewPassword.Focus();
                    return false;
                }
                // Example: new "x1" with confirmation "x2" passes both emptiness checks and fails
                // here.
                if (!string.Equals(txtNewPassword.Text, txtConfirmNewPassword.Text))
                {
                    DisplayAlert("Error", "La nueva contraseña no coincide con su confirmación", "Aceptar");
                    txtConfirmNewPassword.Focus();
                    return false;
                }
            }
            return true;
        }
    }
}
