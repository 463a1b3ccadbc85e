namespace FreezerReader.Utils
{
    // Name and logo of the entity the phone is registered to
    public static class RegistrationSelect
    {
        public static string EntityName()
        {
            return App.RegisteredEntity > 0 ? "Entidade " + App.RegisteredEntity : string.Empty;
        }

        public static string ImageLogo()
        {
            return App.RegisteredEntity > 0 ? "logo_" + App.RegisteredEntity + ".png" : "logo.png";
        }
    }
}
