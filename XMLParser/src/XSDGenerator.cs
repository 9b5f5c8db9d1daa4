/*
 * Holds the schema of the lower-case configuration format as one constant and hands out a reader
 * over it. The tree runs root, subscriptions, subscription, then storages and services; each
 * hostedservice holds schedules and deployments, and each deployment holds its roles and
 * topschedules. Roles name the schedules they follow only by a string attribute, and deployments
 * name their storage the same way, so the schema checks that these names are present but not that
 * they match anything. With no targetNamespace, elementFormDefault='qualified' leaves every
 * element in no namespace, so a document must not put its elements in a default namespace.
 */
using System;
using System.IO;

namespace XMLParser {

    /// <summary>
    /// The schema of the scaling configuration that AutoScallingXmlParser reads. No target
    /// namespace; every element and attribute the parser reads is declared, since the validator
    /// counts warnings as failures.
    /// </summary>
    public class XSDGenerator {

        /// <summary>
        /// xs:all lets the children of subscription, hostedservice, schedule, deployment and
        /// topschedule come in any order, each at most once, while xs:sequence wrappers hold the
        /// repeating items. Where minOccurs is left out it is 1: a subscription must have services,
        /// subscriptions needs at least one subscription, services at least one hostedservice, a
        /// deployment needs its roles with at least one role, and each role needs at least one
        /// schedule. The flags are xs:boolean, so 'yes' fails validation; day names are xs:string,
        /// so any text passes here. The daysofweek type is shared by schedule and topschedule.
        /// </summary>
        private const string XSD =
@"<xs:schema xmlns:xs='http://www.w3.org/2001/XMLSchema' elementFormDefault='qualified'>
  <xs:complexType name='daysofweek'>
    <xs:sequence>
      <xs:element name='dayofweek' minOccurs='0' maxOccurs='unbounded'>
        <xs:complexType><xs:attribute name='name' type='xs:string' use='required'/></xs:complexType>
      </xs:element>
    </xs:sequence>
  </xs:complexType>
  <xs:element name='root'>
    <xs:complexType><xs:sequence><xs:element name='subscriptions'>
      <xs:complexType><xs:sequence><xs:element name='subscription' maxOccurs='unbounded'>
        <xs:complexType>
          <xs:all>
            <xs:element name='storages' minOccurs='0'>
              <xs:complexType><xs:sequence><xs:element name='storage' minOccurs='0' maxOccurs='unbounded'>
                <xs:complexType>
                  <xs:attribute name='name' type='xs:string' use='required'/>
                  <xs:attribute name='key' type='xs:string' use='required'/>
                </xs:complexType>
              </xs:element></xs:sequence></xs:complexType>
            </xs:element>
            <xs:element name='services'>
              <xs:complexType><xs:sequence><xs:element name='hostedservice' maxOccurs='unbounded'>
                <xs:complexType>
                  <xs:all>
                    <xs:element name='schedules' minOccurs='0'>
                      <xs:complexType><xs:sequence><xs:element name='schedule' minOccurs='0' maxOccurs='unbounded'>
                        <xs:complexType>
                          <xs:all>
                            <xs:element name='description' type='xs:string' minOccurs='0'/>
                            <xs:element name='daysofweek' type='daysofweek' minOccurs='0'/>
                            <xs:element name='timelist' minOccurs='0'>
                              <xs:complexType><xs:sequence><xs:element name='timeschedule' minOccurs='0' maxOccurs='unbounded'>
                                <xs:complexType>
                                  <xs:attribute name='default' type='xs:boolean'/>
                                  <xs:attribute name='hour' type='xs:int'/>
                                  <xs:attribute name='minute' type='xs:int'/>
                                  <xs:attribute name='instances' type='xs:int'/>
                                </xs:complexType>
                              </xs:element></xs:sequence></xs:complexType>
                            </xs:element>
                          </xs:all>
                          <xs:attribute name='name' type='xs:string' use='required'/>
                          <xs:attribute name='default' type='xs:boolean'/>
                        </xs:complexType>
                      </xs:element></xs:sequence></xs:complexType>
                    </xs:element>
                    <xs:element name='deployments' minOccurs='0'>
                      <xs:complexType><xs:sequence><xs:element name='deployment' minOccurs='0' maxOccurs='unbounded'>
                        <xs:complexType>
                          <xs:all>
                            <xs:element name='roles'>
                              <xs:complexType><xs:sequence><xs:element name='role' maxOccurs='unbounded'>
                                <xs:complexType>
                                  <xs:sequence><xs:element name='schedule' maxOccurs='unbounded'>
                                    <xs:complexType><xs:attribute name='name' type='xs:string' use='required'/></xs:complexType>
                                  </xs:element></xs:sequence>
                                  <xs:attribute name='name' type='xs:string' use='required'/>
                                  <xs:attribute name='maxinstances' type='xs:int'/>
                                </xs:complexType>
                              </xs:element></xs:sequence></xs:complexType>
                            </xs:element>
                            <xs:element name='topschedules' minOccurs='0'>
                              <xs:complexType><xs:sequence><xs:element name='topschedule' minOccurs='0' maxOccurs='unbounded'>
                                <xs:complexType>
                                  <xs:all><xs:element name='daysofweek' type='daysofweek' minOccurs='0'/></xs:all>
                                  <xs:attribute name='initialhour' type='xs:int' use='required'/>
                                  <xs:attribute name='initialminute' type='xs:int'/>
                                  <xs:attribute name='finalhour' type='xs:int'/>
                                  <xs:attribute name='finalminute' type='xs:int'/>
                                  <xs:attribute name='instances' type='xs:int'/>
                                  <xs:attribute name='stop' type='xs:boolean'/>
                                  <xs:attribute name='delete' type='xs:boolean'/>
                                  <xs:attribute name='slot' type='xs:string'/>
                                </xs:complexType>
                              </xs:element></xs:sequence></xs:complexType>
                            </xs:element>
                          </xs:all>
                          <xs:attribute name='name' type='xs:string' use='required'/>
                          <xs:attribute name='storagerelativepath' type='xs:string' use='required'/>
                          <xs:attribute name='storage' type='xs:string' use='required'/>
                        </xs:complexType>
                      </xs:element></xs:sequence></xs:complexType>
                    </xs:element>
                  </xs:all>
                  <xs:attribute name='name' type='xs:string' use='required'/>
                  <xs:attribute name='urlprefix' type='xs:string' use='required'/>
                </xs:complexType>
              </xs:element></xs:sequence></xs:complexType>
            </xs:element>
          </xs:all>
          <xs:attribute name='name' type='xs:string' use='required'/>
          <xs:attribute name='id' type='xs:string' use='required'/>
        </xs:complexType>
      </xs:element></xs:sequence></xs:complexType>
    </xs:element></xs:sequence></xs:complexType>
  </xs:element>
</xs:schema>";

        /// <summary>
        /// The schema text, ready for XmlReader.Create.
        /// </summary>
        public static TextReader getXSD() {
            // Each call wraps the constant in a new StringReader positioned at its start, so a
            // reader that was read to its end or disposed leaves later calls unaffected; the
            // caller owns the reader it gets.
            return new StringReader(XSD);
        }
    }
}
