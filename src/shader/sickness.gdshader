shader_type canvas_item;

// Placeholder: COLOR already holds the texture times the vertex colour, so nothing changes.
void fragment() {
}
