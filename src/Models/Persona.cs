namespace ObneLin.Models
{
    /// <summary>
    /// A person of the team shown in the about page: picture, name and job.
    /// </summary>
    public class Persona
    {
        public string Image { get; set; }

        public string Nome { get; set; }

        public string Lavoro { get; set; }
    }
}
