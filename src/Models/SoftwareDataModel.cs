/*
 * Plain data for one software entry; Declinations nests entries of the same shape as its variants.
 */
namespace Manager.Core.Models
{
  using System.Collections.Generic;

  public class SoftwareDataModel
  {
    public string Name { get; set; }

    public string DisplayName { get; set; }

    public string Description { get; set; }

    public string Url { get; set; }

    public string Icon { get; set; }

    public List<SoftwareDataModel> Declinations { get; set; }
  }
}
