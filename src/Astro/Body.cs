namespace SoulFormula.Astro {
    //  The planets, then the fictive points; Names.Body and the other tables indexed by Body keep this order.
    public enum Body {
        Sun, Moon, Mercury, Venus, Mars, Jupiter, Saturn, Uranus, Neptune, Pluto,
        Node, Lilith, Selena, Chiron, Fortune
    }
}
