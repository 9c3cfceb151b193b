namespace RendaDex.Media.Model.DB
{
    using System.Collections.Generic;

    /// <summary>
    /// A player (screen device) of the media platform.
    /// </summary>
    public class PlayerModel
    {
        public string DeviceId { get; set; }
        public List<PlayerAttributeModel> Attributes { get; set; }
    }

    public class PlayerAttributeModel
    {
        public string Name { get; set; }
        public string Value { get; set; }
    }
}
