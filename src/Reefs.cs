/*
 * XML root: <Reefs> with each Reef as a direct <Reef> child, no wrapper.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

[Serializable]
[XmlRoot("Reefs")]
public class Reefs
{
    [XmlElement("Reef")]
    public List<Reef> reefs;
}
